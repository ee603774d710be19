/*
 * Sends a text message through Clickatell's HTTP sendmsg endpoint. The execution validates
 * parameters and fills UriFormat with the username, password, API key, a cleaned phone number and
 * the message. It then issues a GET through a sender from the injected or default factory. A
 * non-success HTTP status throws from EnsureSuccessStatusCode. With no catch here, that exception
 * and any network failure leave the execution function instead of becoming an error result.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Net.Http;
    using System.Net;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;

    [ActionCategory("Category_SMS")]
    [ActionWarning("ClickATell_Warning")]
    [ActionDescription("SMSClickatell_Name", "SMSClickatell_Description")]
    public class SMSClickatellAction : ActionBase
    {
        /// <summary>
        /// Chosen once in the constructor; each run creates its own sender from it.
        /// </summary>
        private IHTTPSenderFactory senderFactory;

        public override ActionExpense Expense { get { return ActionExpense.High; } }
        public override Boolean SupportsFail { get { return true; } }
        public override Boolean SupportsTimeout { get { return true; } }

        /// <summary>
        /// Values are inserted in the order user, password, api_id, to, text. Every value is
        /// URL-encoded by this class.
        /// </summary>
        private const String UriFormat = "https://api.clickatell.com/http/sendmsg?user={0}&password={1}&api_id={2}&to={3}&text={4}";

        /// <summary>
        /// StringLength declares a 160-character limit on the text before encoding. Encoding can
        /// make the query value longer; for example, each comma becomes '%2C'.
        /// </summary>
        [Required]
        [UIHints("textarea")]
        [SupportsBinding]
        [ParameterPriority(5, true)]
        [StringLength(160)]
        [ActionDescription("SMSClickatell_Message_Name", "SMSClickatell_Message_Description")]
        [ActionPlaceHolder("SMSClickatell_Message_PlaceHolder")]
        public StringActionVariable Message { get; set; }

        [Required]
        [UIHints("phone")]
        [SupportsBinding]
        [ParameterPriority(4, true)]
        [ActionDescription("SMSClickatell_To_Name", "SMSClickatell_To_Description")]
        [ActionPlaceHolder("SMSClickatell_To_PlaceHolder")]
        public StringActionVariable To { get; set; }

        [Required]
        [SupportsBinding]
        [ParameterPriority(1, false)]
        [ActionDescription("SMSClickatell_Username_Name", "SMSClickatell_Username_Description")]
        [ActionPlaceHolder("SMSClickatell_Username_PlaceHolder")]
        public StringActionVariable Username { get; set; }

        [Required]
        [SupportsBinding]
        [UIHints("password")]
        [ParameterPriority(2, false)]
        [ActionDescription("SMSClickatell_Password_Name", "SMSClickatell_Password_Description")]
        public StringActionVariable Password { get; set; }

        [Required]
        [SupportsBinding]
        [ParameterPriority(3, false)]
        [ActionDescription("SMSClickatell_APIKey_Name", "SMSClickatell_APIKey_Description")]
        public StringActionVariable APIKey { get; set; }

        /// <summary>
        /// All five values start as null strings so each property exists before ParseParameters
        /// runs. The factory falls back to DefaultHTTPSenderFactory when none is given.
        /// </summary>
        public SMSClickatellAction(Dictionary<string, object> parameters, IHTTPSenderFactory httpSenderFactory = null) : base(parameters)
        {
            Message = new StringActionVariable(null);
            To = new StringActionVariable(null);
            Username = new StringActionVariable(null);
            Password = new StringActionVariable(null);
            APIKey = new StringActionVariable(null);

            ParseParameters(parameters);
            this.senderFactory = httpSenderFactory ?? new DefaultHTTPSenderFactory();
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);
                // Before encoding, the phone number loses parentheses, plus signs, spaces and
                // hyphens, so '+1 (555) 123-4567' is sent as '15551234567'. Other characters, such
                // as dots, are kept.
                var uri = String.Format(UriFormat,
                    WebUtility.UrlEncode(this.Username.GetValue(context)),
                    WebUtility.UrlEncode(this.Password.GetValue(context)),
                    WebUtility.UrlEncode(this.APIKey.GetValue(context)),
                    WebUtility.UrlEncode(this.To.GetValue(context).Replace(")", "").Replace("(", "").Replace("+", "").Replace(" ", "").Replace("-", "")),
                    this.FormatMessage(this.Message.GetValue(context)));

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                var httpSender = senderFactory.Create();
                // A new CookieContainer is used for each request. The credentials travel in the
                // query string, so no NetworkCredential is passed.
                var response = await httpSender.SendAsync(request, new CookieContainer(), false, null);

                response.EnsureSuccessStatusCode();

                return ActionResult.Success();
            };
        }

        /// <summary>
        /// URL-encodes the message text with WebUtility.UrlEncode, so 'Door 3 open' becomes
        /// 'Door+3+open'.
        /// </summary>
        private String FormatMessage(String message)
        {
            return WebUtility.UrlEncode(message);
        }
    }
}
