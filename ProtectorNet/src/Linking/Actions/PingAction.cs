namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using Resources;

    /// <summary>
    /// Ping Action
    /// </summary>
    [ActionCategory("Category_Network")]
    [ActionDescription("Ping_Name", "Ping_Description")]
    public class PingAction : ActionBase, IAction
    {
        /// <summary>
        /// Starts as null; the value comes only from parsed parameters, since the property has no
        /// setter.
        /// </summary>
        private StringActionVariable address = new StringActionVariable(null);
        private IPingSenderFactory pingSenderFactory;
        
        /// <summary>
        /// Gets the Ip address of machine to ping
        /// </summary>
        [Required]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [ActionDescription("Ping_Address_Name", "Ping_Address_Description")]
        [ActionPlaceHolder("Ping_Address_PlaceHolder")]
        public StringActionVariable Address
        {
            get { return this.address; }
        }

        /// <summary>
        /// Gets a value indicating whether Action supports Fail
        /// </summary>
        public override bool SupportsFail
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the action expense 
        /// </summary>        
        public override ActionExpense Expense
        {
            get { return ActionExpense.High; }
        }

        /// <summary>
        /// Gets a value indicating whether Action supports timeout
        /// </summary>
        public override bool SupportsTimeout
        {
            get { return true; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PingAction" /> class. Mainly used for testing purposes.
        /// </summary>
        /// <param name="parameters">parameters</param>
        /// <param name="pingFactory">Custom ping sender</param>
        public PingAction(System.Collections.Generic.Dictionary<string, object> parameters, IPingSenderFactory pingFactory = null)
            : base(parameters)
        {
            // With no factory supplied, real ICMP pings are sent; tests pass their own factory
            // instead.
            this.pingSenderFactory = pingFactory ?? new DefaultPingSenderFactory();

            this.ParseParameters(parameters);
        }

        /// <summary>
        /// Builds Execution function delegate
        /// </summary>
        /// <returns>Execution function delegate</returns>
        protected override Func<Linking.IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                // Runs before the try block, so validation exceptions are not turned into error
                // results here.
                this.ValidateParameters(context, true);
                try
                {
                    string pingDest = Address.GetValue(context);
                    // A new sender is made for each run, so runs share no Ping instance.
                    var ping = this.pingSenderFactory.Create();
                    // A ping that does not succeed (timeout or unreachable, for example) does not
                    // throw; it comes back as a status other than Success and is handled below.
                    PingResult result = await ping.SendPingAsync(pingDest);
                    if (result.Status == IPStatus.Success)
                    {
                        // The status is copied into PingActionResult because that type can be
                        // serialised as JSON.
                        return ActionResult.Success(new PingActionResult() { Status = result.Status, RoundTripTime = result.RoundTripTime });
                    }
                    else
                    {
                        // The address is read a second time, so the message shows the bound value
                        // for this context.
                        return ActionResult.Error(
                            string.Format("Ping to {0} failed due to {1}", Address.GetValue(context), result.Status.ToString()));
                    }
                }
                catch (PingException ex)
                {
                    // PingException usually wraps the real cause, such as a bad host name, so the
                    // inner exception is reported when it exists.
                    return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                }
            };
        }

        /// <summary>
        /// Result of a ping command
        /// </summary>
        public class PingResult
        {
            /// <summary>
            /// Gets or sets the rount trip time in milliseconds
            /// </summary>
            public long RoundTripTime { get; set; }
            /// <summary>
            /// Gets or sets the ping status
            /// </summary>
            public IPStatus Status { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="PingResult"/> class
            /// </summary>
            public PingResult()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="PingResult"/> class
            /// </summary>
            /// <param name="status">Status of ping</param>
            /// <param name="rtt">Rount trip time in milliseconds</param>
            public PingResult(IPStatus status, long rtt)
            {
                this.Status = status;
                this.RoundTripTime = rtt;
            }
        }

        /// <summary>
        /// A Default implementation of IPingSender
        /// </summary>
        public class DefaultPingSenderFactory : IPingSenderFactory
        {
            /// <summary>
            /// Creates a ping sender
            /// </summary>
            /// <returns>An object that can ping</returns>
            public IPingSender Create()
            {
                return new PingSender();
            }

            /// <summary>
            /// Default Ping sender
            /// </summary>
            public class PingSender : IPingSender
            {
                /// <summary> Pings the specified address asynchronously </summary>                
                /// <param name="address">Address to ping</param>
                /// <returns>Result of the ping</returns>
                public async Task<PingResult> SendPingAsync(string address)
                {
                    var ping = new Ping();
                    PingReply pr = await ping.SendPingAsync(address);
                    // Round trip time is in milliseconds.
                    return new PingResult(pr.Status, pr.RoundtripTime);
                }
            }
        }

        /// <summary>
        /// Factory for creating a ping sender
        /// </summary>
        public interface IPingSenderFactory
        {
            /// <summary>
            /// Creates a ping sender to ping machines
            /// </summary>
            /// <returns>A ping sender</returns>
            IPingSender Create();
        }

        /// <summary>
        /// Defines a ping command (HELPS WITH TESTING)
        /// </summary>
        public interface IPingSender
        {
            /// <summary>
            /// Pings the specified address asynchronously
            /// </summary>                
            /// <param name="address">Address to ping</param>
            /// <returns>Result of the ping</returns>
            Task<PingResult> SendPingAsync(string address);
        }
    }
}
