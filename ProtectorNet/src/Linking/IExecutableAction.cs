using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Actions;

namespace ProtectorNet.Linking
{
    /// <summary>
    /// Represents an Action with the given context.
    /// </summary>
    public interface IExecutableAction
    {
        /// <summary>
        /// Given the provided container, this method is called asynchronously to perform the given action. The returned
        /// action result is then processed in some fashion.
        /// </summary>
        Func<IActionContext, Task<ActionResult>> Action { get; }

        /// <summary>
        /// Points to the next step to execute if the current action succeeds. If this is null,
        /// the default next action will be used which is just to keep continuing down the set of plans.
        /// </summary>
        IExecutableAction Then { get; set; }

        /// <summary>
        /// Points to the next step to execute if the current action fails. If this is null,
        /// the default next action will be used which is just to keep continuing down the chain/end the path it's on.
        /// </summary>
        IExecutableAction Fail { get; set; }

        /// <summary>
        /// Similar to the "Then" action in that it will be operated after the current action, however
        /// the difference here is that it will not stop the chain if the result returns an IExecutableAction.
        /// This can be used to create a "finally" workflow.
        /// </summary>
        IExecutableAction Always { get; set; }
        
        /// <summary>
        /// The expense of executing this action.
        /// </summary>
        ActionExpense Expense { get; }

        /// <summary>
        /// The underlying action.
        /// </summary>
        Type ActionType { get; }

        /// <summary>
        /// The original action that this executable action was compiled from. 
        /// </summary>
        IAction UnderlyingAction { get; }
    }
}
