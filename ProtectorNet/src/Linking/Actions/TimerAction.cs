namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using ActionVariables;
    using Resources;

    /// <summary>Timer action</summary>
    [ActionCategory("Category_General")]
    [ActionDescription("Timer_Name", "Timer_Description")]
    public class TimerAction : ActionBase, IAction
    {
        private IDelayHelperFactory delayHelperFactory;
        
        /// <summary>
        /// Gets the expense of action
        /// </summary>
        public override ActionExpense Expense
        {
            get { return ActionExpense.LongRunning; }
        }

        /// <summary>
        /// Gets a value indicating whether action supports fail
        /// </summary>
        public override bool SupportsFail
        { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether action supports timeout
        /// </summary>
        public override bool SupportsTimeout
        { get { return false; } }

        /// <summary>
        /// Gets or sets Delay
        /// </summary>
        [Required]
        [Range(100, 86400000)]
        [SupportsBinding]        
        [ParameterPriority(1,true)]
        [UIHints(UIHintsAttribute.MilliSeconds)]
        [ActionDescription("Timer_Delay_Name", "Timer_Delay_Description")]
        public PrimitiveActionVariable<int> Delay { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerAction" /> class. 
        /// Mainly used for testing purposes.
        /// </summary>
        /// <param name="parameters">Action parameters</param>
        /// <param name="delayHelperFactory">The delay helper factory.</param>
        public TimerAction(System.Collections.Generic.Dictionary<string, object> parameters, IDelayHelperFactory delayHelperFactory = null)
            : base(parameters) 
        {
            // With no factory given, the default delay helper is used. Execution below calls
            // Task.Delay directly and does not use this factory.
            this.delayHelperFactory = delayHelperFactory ?? new DefaultDelayHelperFactory();
            // The default is 0, which is below the declared Range of 100; the check below then
            // ends the run at once.
            Delay = new PrimitiveActionVariable<int>(0);

            ParseParameters(parameters);
        }

        /// <summary>
        /// Builds Execution function delegate
        /// </summary>
        /// <returns>Execution function delegate</returns>
        protected override Func<Linking.IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                this.ValidateParameters(context, true);

                // Zero or negative delays return success at once instead of calling Task.Delay,
                // which throws for negatives other than -1.
                if (Delay.GetValue(context) <= 0)
                {
                    return ActionResult.Success();
                }
                else
                {
                    // The value is read again here; the Range upper bound of 86400000 ms is 24
                    // hours, which fits in an int.
                    await Task.Delay(Delay.GetValue(context));
                    return ActionResult.Success();
                }
            };
        }

        /// <summary> A Default implementation of IDelayHelper </summary>
        public class DefaultDelayHelperFactory : IDelayHelperFactory
        {
            /// <summary>Creates a delay helper</summary>            
            /// <returns>The delay helper</returns>
            public IDelayHelper Create()
            {
                return new DelayHelper();
            }

            /// <summary>Default delay helper</summary>
            public class DelayHelper : IDelayHelper
            {
                /// <summary>Waits for the specified timeout</summary>                
                /// <param name="msTimeout">Time to wait for in milliseconds</param>
                /// <returns>A task that supports waiting </returns>
                public Task WaitFor(int msTimeout)
                {
                    return Task.Delay(msTimeout);
                }
            }
        }

        /// <summary>Factory for creating a delay helper</summary>
        public interface IDelayHelperFactory
        {
            /// <summary>Creates a delay helper</summary>            
            /// <returns>The delay helper</returns>
            IDelayHelper Create();
        }

        /// <summary>Defines a delay/wait mechanism (HELPS WITH TESTING)</summary>
        public interface IDelayHelper
        {
            /// <summary>Waits for the specified timeout</summary>                
            /// <param name="msTimeout">Time to wait for in milliseconds</param>
            /// <returns>A task that supports waiting </returns>
            Task WaitFor(int msTimeout);
        }
    }
}
