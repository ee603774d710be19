/*
 * Sends a text message through Twilio's REST Messages resource. The execution builds the URL from
 * the base URI and the account SID. It posts To, From and Body as form-encoded content,
 * authenticating with the account SID and auth token as a NetworkCredential. Both phone numbers
 * are reduced to a plus sign followed by the remaining characters. A non-success status throws
 * from EnsureSuccessStatusCode and, with no catch here, leaves the execution function as an
 * exception.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;

    // See: https://versions.twilio.com/2010-04-01.json

    [ActionCategory("Category_SMS")]
    [ActionWarning("Twilio_Warning")]
    [ActionDescription("SMSTwilio_Name", "SMSTwilio_Description")]
    public class SMSTwilioAction : ActionBase
    {
        /// <summary>
        /// Set once by the constructor; every run creates a new sender from it.
        /// </summary>
        private IHTTPSenderFactory senderFactory;
        public override ActionExpense Expense { get { return ActionExpense.High; } }
        public override Boolean SupportsFail { get { return true; } }
        public override Boolean SupportsTimeout { get { return true; } }

        [Required]
        [UIHints("textarea")]
        [SupportsBinding]
        [ParameterPriority(5, true)]
        [StringLength(160)]
        [ActionDescription("SMSTwilio_Message_Name", "SMSTwilio_Message_Description")]
        [ActionPlaceHolder("SMSTwilio_Message_PlaceHolder")]
        public StringActionVariable Message { get; set; }

        [Required]
        [UIHints("phone")]
        [SupportsBinding]
        [ParameterPriority(3, true)]
        [ActionDescription("SMSTwilio_To_Name", "SMSTwilio_To_Description")]
        [ActionPlaceHolder("SMSTwilio_To_PlaceHolder")]
        public StringActionVariable To { get; set; }

        [Required]
        [UIHints("phone")]
        [SupportsBinding]
        [ParameterPriority(4, false)]
        [ActionDescription("SMSTwilio_From_Name", "SMSTwilio_From_Description")]
        [ActionPlaceHolder("SMSTwilio_From_PlaceHolder")]
        public StringActionVariable From { get; set; }

        [Required]
        [SupportsBinding]
        [ParameterPriority(1, false)]
        [ActionDescription("SMSTwilio_AccountSid_Name", "SMSTwilio_AccountSid_Description")]
        public StringActionVariable AccountSid { get; set; }

        [Required]
        [SupportsBinding]
        [UIHints("password")]
        [ParameterPriority(2, false)]
        [ActionDescription("SMSTwilio_AuthToken_Name", "SMSTwilio_AuthToken_Description")]
        public StringActionVariable AuthToken { get; set; }

        /// <summary>
        /// The same default URI appears in the DefaultValue attribute and in the constructor, so
        /// changing one without the other makes them disagree.
        /// </summary>
        [Required]
        [SupportsBinding]
        [DefaultValue("https://api.twilio.com/2010-04-01")]
        [ParameterPriority(99, false)]
        [ActionDescription("SMSTwilio_TwilioBaseURI_Name", "SMSTwilio_TwilioBaseURI_Description")]
        [ActionPlaceHolder("SMSTwilio_TwilioBaseURI_PlaceHolder")]
        public StringActionVariable TwilioBaseURI { get; set; }

        /// <summary>
        /// Every variable except the base URI starts as a null string, and the base URI starts
        /// filled with the default. The sender factory falls back to DefaultHTTPSenderFactory when
        /// none is given.
        /// </summary>
        public SMSTwilioAction(Dictionary<string, object> parameters, IHTTPSenderFactory httpSenderFactory = null) : base(parameters)
        {
            Message = new StringActionVariable(null);
            To = new StringActionVariable(null);
            From = new StringActionVariable(null);
            AccountSid = new StringActionVariable(null);
            AuthToken = new StringActionVariable(null);
            TwilioBaseURI = new StringActionVariable("https://api.twilio.com/2010-04-01");

            ParseParameters(parameters);
            this.senderFactory = httpSenderFactory ?? new DefaultHTTPSenderFactory();
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {

            return async context =>
            {
                this.ValidateParameters(context, true);
                var uri = this.TwilioBaseURI.GetValue(context) + "/Accounts/" + this.AccountSid.GetValue(context) + "/Messages";

                // Both numbers lose parentheses, plus signs, spaces and hyphens and then get a
                // single leading '+', so '1 (555) 123-4567' and '+1-555-123-4567' both become
                // '+15551234567'. The body is passed as entered, and FormUrlEncodedContent does
                // the encoding.
                var parameters = new List<KeyValuePair<String, String>>
                {
                    new KeyValuePair<String, String>("To", "+" + this.To.GetValue(context).Replace(")", "").Replace("(", "").Replace("+", "").Replace(" ", "").Replace("-", "")),
                    new KeyValuePair<String, String>("From", "+" + this.From.GetValue(context).Replace(")", "").Replace("(", "").Replace("+", "").Replace(" ", "").Replace("-", "")),
                    new KeyValuePair<String, String>("Body", this.Message.GetValue(context))
                };

                var encodedContent = new FormUrlEncodedContent(parameters);
                var httpSender = senderFactory.Create();

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Content = new FormUrlEncodedContent(parameters);
                // Unlike the Clickatell action, the credentials go as a NetworkCredential of
                // account SID and auth token rather than in the URL.
                var response = await httpSender.SendAsync(request, new CookieContainer(), false, new NetworkCredential(this.AccountSid.GetValue(context), this.AuthToken.GetValue(context)));

                response.EnsureSuccessStatusCode();
                return ActionResult.Success();
            };
        }
    }
}
