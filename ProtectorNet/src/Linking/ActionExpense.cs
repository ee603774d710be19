using System.ComponentModel.DataAnnotations;
using ProtectorNet.Linking.ActionVariables;

namespace ProtectorNet.Linking
{
    /// <summary>
    /// A quick way of determining the categorization of an action when it comes to execution. 
    /// </summary>
    public enum ActionExpense
    {
        /// <summary>
        /// This will indicate that the execution of this action does not take a 
        /// lot of time or resources.
        /// </summary>
        Low,
        /// <summary>
        /// Indicates that this action takes up greater amounts of resources
        /// and could potentially affect the responsiveness of the system if
        /// it were executed on the main thread.
        /// </summary>
        High,
        /// <summary>
        /// Indicates that this action sometimes could take a significant amount of
        /// time to execute and as such should be queued up and processed separately.
        /// Examples of such are operations like sending multiple emails or
        /// if the whole ActionPlan as a whole takes a significant amount of time.
        /// </summary>
        LongRunning,
    }
}
