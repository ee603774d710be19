/*
 * Runs one HTTP request as a linking action and turns the reply into an ActionResult. The
 * constructor sets default variables, lets ParseParameters replace them and picks a sender
 * factory. The returned execution function resolves the variables for each context, builds the
 * request, sends it through a sender from the factory and passes the reply content to WrapContent.
 * A 2xx reply gives Success. Any other status, or an exception inside the try, gives Error.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using ProtectorNet.Linking.ContentWrappers;

    /// <summary>
    /// Sends an HTTP request and returns the status code and the response content, wrapped by its
    /// media type, as the action result.
    /// </summary>
    [ActionCategory("Category_Network")]
    [ActionDescription("HttpRequest_Name", "HttpRequest_Description")]
    public class HttpRequestAction : ActionBase
    {
        private IHTTPSenderFactory senderFactory;

        public override ActionExpense Expense { get { return ActionExpense.High; } }
        /// <summary>
        /// True because the execution function returns Error both for non-success statuses and for
        /// caught exceptions.
        /// </summary>
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return true; } }

        [Required]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints("url")]
        [ActionDescription("HttpRequest_Address_Name", "HttpRequest_Address_Description")]
        [ActionPlaceHolder("HttpRequest_Address_PlaceHolder")]
        public StringActionVariable Address { get; set; }

        [Required]
        [SupportsBinding]
        [DefaultValue("GET")]
        [ParameterPriority(2, true)]
        [ActionDescription("HttpRequest_Method_Name", "HttpRequest_Method_Description")]
        public StringActionVariable Method { get; set; }

        [SupportsBinding]
        [ParameterPriority(3, false)]
        [ActionDescription("HttpRequest_Headers_Name", "HttpRequest_Headers_Description")]
        public DictionaryActionVariable Headers { get; set; }

        [SupportsBinding]
        [UIHints("textarea")]
        [ParameterPriority(4, false)]
        [ActionDescription("HttpRequest_Body_Name", "HttpRequest_Body_Description")]
        public StringActionVariable Body { get; set; }

        [SupportsBinding]
        [ParameterPriority(5, false)]
        [ActionDescription("HttpRequest_ContentType_Name", "HttpRequest_ContentType_Description")]
        public StringActionVariable ContentType { get; set; }

        [SupportsBinding]
        [UIHints("flag")]
        [DefaultValue(false)]
        [ParameterPriority(6, false)]
        [ActionDescription("HttpRequest_BypassCertificateValidation_Name", "HttpRequest_BypassCertificateValidation_Description")]
        public PrimitiveActionVariable<bool> BypassCertificateValidation { get; set; }

        [SupportsBinding]
        [UIHints("flag")]
        [DefaultValue(false)]
        [ParameterPriority(7, false)]
        [ActionDescription("HttpRequest_UseCookieContainer_Name", "HttpRequest_UseCookieContainer_Description")]
        public PrimitiveActionVariable<bool> UseCookieContainer { get; set; }

        /// <summary>
        /// The sender factory can be injected, for example in tests. When it is null, the default
        /// factory is used.
        /// </summary>
        public HttpRequestAction(Dictionary<string, object> parameters, IHTTPSenderFactory httpSenderFactory = null) : base(parameters)
        {
            // Defaults are set first, so any variable that ParseParameters leaves unset keeps
            // them.
            Address = new StringActionVariable(null);
            Method = new StringActionVariable("GET");
            Headers = new DictionaryActionVariable();
            Body = new StringActionVariable(null);
            ContentType = new StringActionVariable(null);
            BypassCertificateValidation = new PrimitiveActionVariable<bool>(false);
            UseCookieContainer = new PrimitiveActionVariable<bool>(false);
            ParseParameters(parameters);
            // With no injected factory, DefaultHTTPSenderFactory is used, so senderFactory is
            // never null after construction.
            this.senderFactory = httpSenderFactory ?? new DefaultHTTPSenderFactory();
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);
                string address = this.Address.GetValue(context);
                // The method is upper-cased, so "post" is sent as POST. Everything before the try
                // runs outside its catch. An exception raised here leaves the function instead of
                // becoming an Error result.
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(this.Method.GetValue(context).ToUpper()), address);

                string body = this.Body.GetValue(context);
                // Only a non-null body creates content, so an empty string still sends empty
                // content. StringContent sets its own Content-Type, which a non-empty ContentType
                // replaces. MediaTypeHeaderValue.Parse throws FormatException on a malformed
                // value.
                if (body != null)
                {
                    request.Content = new StringContent(body);
                    string contentType = this.ContentType.GetValue(context);
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    }
                }

                // Headers are applied after the body, so a Content-Type entry here wins over
                // ContentType. Example: with a body and {"Content-Type": "application/json"},
                // request.Headers rejects the key and the content header is swapped. Without a
                // body, content headers are dropped.
                foreach (var key in this.Headers.Keys)
                {
                    object value;
                    // A key that yields null is sent as an empty string, because
                    // Convert.ToString(null) returns empty.
                    this.Headers.TryGetObject(context, key, out value);
                    // Content headers belong to the content, all others to the request.
                    if (!request.Headers.TryAddWithoutValidation(key, Convert.ToString(value)) && request.Content != null)
                    {
                        // Removing first replaces the existing value instead of adding a second
                        // one.
                        request.Content.Headers.Remove(key);
                        request.Content.Headers.TryAddWithoutValidation(key, Convert.ToString(value));
                    }
                }

                var httpSender = senderFactory.Create();
                try
                {
                    // With UseCookieContainer set, the shared context.CommonContainer carries
                    // cookies between requests. Otherwise each send gets a fresh, empty container.
                    var response = await httpSender.SendAsync(request,
                        this.UseCookieContainer.GetValue(context) ? context.CommonContainer : new CookieContainer(),
                        this.BypassCertificateValidation.GetValue(context), null);

                    var result = new HttpRequestActionResult { StatusCode = response.StatusCode, Content = await WrapContent(response.Content) };

                    // A non-success status is a failure; its status and content still go to the
                    // Fail branch.
                    if (!response.IsSuccessStatusCode)
                    {
                        return ActionResult.Error(string.Format("Request to {0} returned {1}", address, (int)response.StatusCode), result);
                    }
                    return ActionResult.Success(result);
                }
                catch (Exception ex)
                {
                    // When the caught exception wraps another, the inner one is reported; only one
                    // level is unwrapped.
                    return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                }
            };
        }

        /// <summary>
        /// JSON and XML are wrapped so their values can be read by path, images as base64, text as
        /// a string, anything else as a file.
        /// </summary>
        private static async Task<IContentWrapper> WrapContent(HttpContent content)
        {
            if (content == null)
            {
                return new NullObjectContentWrapper();
            }
            // A missing Content-Type gives an empty media type. Lower-casing makes the checks
            // case-insensitive, so Application/JSON matches.
            string mediaType = content.Headers.ContentType != null ? content.Headers.ContentType.MediaType.ToLower() : "";
            // Order matters: json and xml are substring tests made before the prefix tests. So
            // application/problem+json is JSON, text/xml is XML, and image/svg+xml is XML, not an
            // image.
            if (mediaType.Contains("json"))
            {
                return new JSONContentWrapper(await content.ReadAsStringAsync());
            }
            if (mediaType.Contains("xml"))
            {
                return new XMLContentWrapper(await content.ReadAsStringAsync());
            }
            if (mediaType.StartsWith("image/"))
            {
                return new ImageContentWrapper(await content.ReadAsByteArrayAsync());
            }
            if (mediaType.StartsWith("text/") || mediaType == "")
            {
                return new StringContentWrapper(await content.ReadAsStringAsync());
            }
            // Any other type, such as application/pdf, is passed on as a stream with its
            // Content-Disposition file name, or an empty name.
            var fileName = content.Headers.ContentDisposition != null ? content.Headers.ContentDisposition.FileName : null;
            return new FileContentWrapper(await content.ReadAsStreamAsync(), fileName ?? "", mediaType);
        }
    }
}
