/*
 * Builds a linking action that sends one email each time it runs. The constructor gives every
 * parameter an empty default and then applies the given parameters. The execution function
 * validates them, finds the email configuration, resolves each bound value against the action
 * context, assembles a MailMessage with recipients, body and attachments, and sends it through the
 * configuration's client. A missing configuration, or any exception while the message is built or
 * sent, comes back as an error result.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Net.Mail;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using ProtectorNet.Linking.Server;

    /// <summary>
    /// Sends an email through the tenant's email configuration. From falls back to the
    /// configuration's reply address; up to three file attachments are sent along.
    /// </summary>
    [ActionCategory("Category_General")]
    [ActionDescription("Email_Name", "Email_Description")]
    public class EmailAction : ActionBase
    {
        private ILinkingDataManager dataManager;

        public override ActionExpense Expense { get { return ActionExpense.High; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return true; } }

        [Required]
        [SupportsBinding]
        [UIHints("emails")]
        [ParameterPriority(1, true)]
        [ActionDescription("Email_To_Name", "Email_To_Description")]
        [ActionPlaceHolder("Email_To_PlaceHolder")]
        public StringActionVariable To { get; set; }

        [SupportsBinding]
        [UIHints("emails")]
        [ParameterPriority(4, false)]
        [ActionDescription("Email_CC_Name", "Email_CC_Description")]
        [ActionPlaceHolder("Email_CC_PlaceHolder")]
        public StringActionVariable CC { get; set; }

        [SupportsBinding]
        [UIHints("emails")]
        [ParameterPriority(5, false)]
        [ActionDescription("Email_BCC_Name", "Email_BCC_Description")]
        [ActionPlaceHolder("Email_BCC_PlaceHolder")]
        public StringActionVariable BCC { get; set; }

        [SupportsBinding]
        [UIHints("email")]
        [ParameterPriority(6, false)]
        [ActionDescription("Email_From_Name", "Email_From_Description")]
        [ActionPlaceHolder("Email_From_PlaceHolder")]
        public StringActionVariable From { get; set; }

        [Required]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [ActionDescription("Email_Subject_Name", "Email_Subject_Description")]
        [ActionPlaceHolder("Email_Subject_PlaceHolder")]
        public StringActionVariable Subject { get; set; }

        [SupportsBinding]
        [UIHints("textarea")]
        [ParameterPriority(3, true)]
        [ActionDescription("Email_Body_Name", "Email_Body_Description")]
        [ActionPlaceHolder("Email_Body_PlaceHolder")]
        public StringActionVariable Body { get; set; }

        [SupportsBinding]
        [UIHints("flag")]
        [DefaultValue(false)]
        [ParameterPriority(7, false)]
        [ActionDescription("Email_AllowHTML_Name", "Email_AllowHTML_Description")]
        public PrimitiveActionVariable<bool> AllowHTML { get; set; }

        [SupportsBinding]
        [UIHints("variableonly")]
        [ParameterPriority(8, false)]
        [ActionDescription("Email_Attachment1_Name")]
        [ActionPlaceHolder("Email_Attachment1_PlaceHolder")]
        public FileAttachmentActionVariable Attachment1 { get; set; }

        [SupportsBinding]
        [UIHints("variableonly")]
        [ParameterPriority(9, false)]
        [ActionDescription("Email_Attachment2_Name")]
        [ActionPlaceHolder("Email_Attachment2_PlaceHolder")]
        public FileAttachmentActionVariable Attachment2 { get; set; }

        [SupportsBinding]
        [UIHints("variableonly")]
        [ParameterPriority(10, false)]
        [ActionDescription("Email_Attachment3_Name")]
        [ActionPlaceHolder("Email_Attachment3_PlaceHolder")]
        public FileAttachmentActionVariable Attachment3 { get; set; }

        /// <summary>
        /// The data manager can be injected, for example in tests. When it is null, the registered
        /// one is used when the action runs.
        /// </summary>
        public EmailAction(Dictionary<string, object> parameters, ILinkingDataManager linkingDataManager = null) : base(parameters)
        {
            // Defaults are set before ParseParameters, so a parameter missing from the dictionary
            // still has a variable, holding null, or false for AllowHTML, when GetValue is called.
            To = new StringActionVariable(null);
            CC = new StringActionVariable(null);
            BCC = new StringActionVariable(null);
            From = new StringActionVariable(null);
            Subject = new StringActionVariable(null);
            Body = new StringActionVariable(null);
            AllowHTML = new PrimitiveActionVariable<bool>(false);
            Attachment1 = new FileAttachmentActionVariable(null);
            Attachment2 = new FileAttachmentActionVariable(null);
            Attachment3 = new FileAttachmentActionVariable(null);
            ParseParameters(parameters);
            this.dataManager = linkingDataManager;
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                // Validation runs outside the try block, so an exception from it leaves the
                // function instead of becoming an error result.
                this.ValidateParameters(context, true);
                // The lookup happens inside the function, so each run finds the configuration for
                // its own context.
                var config = await (dataManager ?? IOC.R<ILinkingDataManager>(true)).FindEmailConfiguration(context);
                if (config == null)
                {
                    // The run ends here with an error result, before any message is built.
                    return ActionResult.Error("No email configuration found");
                }

                try
                {
                    using (var message = new MailMessage())
                    {
                        // Each value is resolved once (every GetValue runs its expressions).
                        var from = From.GetValue(context);
                        var cc = CC.GetValue(context);
                        var bcc = BCC.GetValue(context);
                        // Address lists may be separated by ',' or ';'.
                        message.From = new MailAddress(string.IsNullOrEmpty(from) ? config.ReplyAddress : from);
                        // To is required and not null-checked: a null value throws on Replace, an
                        // empty one is rejected by Add, and the catch below turns either into an
                        // error result. A list such as a;b is added as a,b, giving two recipients.
                        message.To.Add(To.GetValue(context).Replace(';', ','));
                        if (!string.IsNullOrEmpty(cc))
                            message.CC.Add(cc.Replace(';', ','));
                        if (!string.IsNullOrEmpty(bcc))
                            message.Bcc.Add(bcc.Replace(';', ','));
                        message.Subject = Subject.GetValue(context);
                        // A null body is sent as an empty string, and IsBodyHtml then decides
                        // whether it is read as HTML or plain text.
                        message.Body = Body.GetValue(context) ?? "";
                        message.IsBodyHtml = AllowHTML.GetValue(context);

                        // The three slots are handled in order and empty slots are skipped, so
                        // setting only Attachment3 still sends one file.
                        foreach (var attachment in new[] { Attachment1, Attachment2, Attachment3 })
                        {
                            var file = attachment.GetValue(context);
                            if (file == null)
                                continue;
                            // Content must be a MemoryStream; any other stream type throws
                            // InvalidCastException, which ends in an error result. Rewinding to 0
                            // sends the whole content even if the stream was read before.
                            var stream = (MemoryStream)file.Content;
                            stream.Position = 0;
                            // Disposing the message at the end of the outer using also disposes
                            // each attachment and its stream, so file.Content cannot be read after
                            // the send.
                            message.Attachments.Add(new Attachment(stream, file.FileName, file.MimeType));
                        }

                        // The client is disposed only after the awaited send completes.
                        using (var client = config.GetClient())
                        {
                            await client.SendMailAsync(message);
                        }
                    }
                    return ActionResult.Success();
                }
                catch (Exception ex)
                {
                    // When the exception wraps another, the inner one is reported, so the result
                    // carries the underlying cause. Otherwise the exception itself is passed.
                    return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                }
            };
        }
    }
}
