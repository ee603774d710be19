using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.Parsers;

namespace ProtectorNet.Linking
{
    /// <summary>
    /// Represents a single action that will be executed inside an ActionPlan.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Does this particular action support a timeout.
        /// </summary>
        bool SupportsTimeout { get; }

        /// <summary>
        /// Timeout to use for this particular action.
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Expense to execute of this action.
        /// </summary>
        ActionExpense Expense { get; }

        /// <summary>
        /// Does this action support the default response to going on the appropiate fail path. Most actions support
        /// this method of branching.
        /// </summary>
        bool SupportsFail { get; }

        /// <summary>
        /// Does this action support the success response to branching down an action plan.
        /// </summary>
        bool SupportsSuccess { get; }

        /// <summary>
        /// Determines if all validation rules have passed.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Returns a list of the validation rule failures. By default this is empty.
        /// </summary>
        IEnumerable<ValidationResult> ValidationResults { get; }

        /// <summary>
        /// Validate the given ContextModel and return if the validation passed or not.
        /// </summary>
        /// <param name="context">The context to validate against.</param>
        /// <param name="throwException">Should this method throw an exception on failed validation.</param>
        void ValidateParameters(IActionContext context, Boolean throwException = true);

        /// <summary>
        /// Converts this action into an executable action.
        /// </summary>
        IExecutableAction ToExecutable();

        /// <summary>
        /// Binds the given key-value pair collection to the internal actions.
        /// </summary>
        /// <param name="parameters">The key-value pair collection to bind.</param>
        void ParseParameters(Dictionary<string, object> parameters);
    }
}
