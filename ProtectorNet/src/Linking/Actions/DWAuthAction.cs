/*
 * Fetches an authentication token for a DW Spectrum server as a linking action. The execution
 * function reads the server address and asks the server's /api/gettime endpoint for its time
 * reply. It deserializes that reply and passes it, with the bound username and password, to
 * DWSpectrumV1CameraSyncronizer.GenerateToken. The token and the realm from the reply are returned
 * in a DWAuthActionResult. Any exception raised while sending or parsing becomes an error result
 * instead of leaving the function.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Threading.Tasks;
    using ProtectorNet.CameraIntegration.DWSpectrumV1;
    using ProtectorNet.Linking.ActionVariables;
    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography;

    [ActionCategory("Category_Camera")]
    [ActionDescription("DWAuth_Name", "DWAuth_Description")]
    public class DWAuthAction : ActionBase
    {
        /// <summary>
        /// Set once in the constructor; each execution asks it for a new sender.
        /// </summary>
        private IHTTPSenderFactory senderFactory;

        public override ActionExpense Expense { get { return ActionExpense.High; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return true; } }

        [Required]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints("url")]
        [ActionDescription("DWAuth_Address_Name", "DWAuth_Address_Description")]
        [ActionPlaceHolder("DWAuth_Address_PlaceHolder")]
        public StringActionVariable Address { get; set; }

        [Required]
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [ActionDescription("DWAuth_Username_Name", "DWAuth_Username_Description")]
        [ActionPlaceHolder("DWAuth_Username_PlaceHolder")]
        public StringActionVariable Username { get; set; }

        [Required]
        [SupportsBinding]
        [ParameterPriority(3, false)]
        [UIHints("password")]
        [ActionDescription("DWAuth_Password_Name", "DWAuth_Password_Description")]
        public StringActionVariable Password { get; set; }

        /// <summary>
        /// The three variables start as null strings so each property exists before ParseParameters
        /// fills in values from the dictionary. A caller may pass its own sender factory; otherwise
        /// a DefaultHTTPSenderFactory is used.
        /// </summary>
        public DWAuthAction(Dictionary<string, object> parameters, IHTTPSenderFactory httpSenderFactory = null) : base(parameters)
        {
            Address = new StringActionVariable(null);
            Username = new StringActionVariable(null);
            Password = new StringActionVariable(null);
            ParseParameters(parameters);
            this.senderFactory = httpSenderFactory ?? new DefaultHTTPSenderFactory();
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{this.Address.GetValue(context)}/api/gettime");
                var httpSender = senderFactory.Create();

                try
                {
                    // A new, empty CookieContainer is created for each run, so no cookies carry
                    // over between executions.
                    var response = await httpSender.SendAsync(request, new CookieContainer(), true, null);
                    // A non-success status throws here and lands in the catch below before any
                    // body is read.
                    response.EnsureSuccessStatusCode();

                    var stream = await response.Content.ReadAsStreamAsync();
                    var getTimeResponse = (DWSpectrumV1CameraSyncronizer.GetTimeResponse)new DataContractJsonSerializer(typeof(DWSpectrumV1CameraSyncronizer.GetTimeResponse)).ReadObject(stream);
                    var token = DWSpectrumV1CameraSyncronizer.GenerateToken(Username.GetValue(context), Password.GetValue(context), getTimeResponse);

                    return ActionResult.Success(new DWAuthActionResult
                    {
                        AuthToken = token,
                        Realm = getTimeResponse.Reply.Realm
                    });
                }
                catch (Exception ex)
                {
                    // One level of wrapping is removed: if the caught exception has an inner
                    // exception, that inner one is reported; otherwise the caught exception itself
                    // is reported.
                    return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                }
            };
        }
    }


    /// <summary>
    /// Output of a successful DWAuthAction: the generated token and the realm that the server
    /// reported in its time reply.
    /// </summary>
    public class DWAuthActionResult : IActionResult
    {
        public string AuthToken { get; set; }
        public string Realm { get; set; }
    }
}
