namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;
    using Resources;

    /// <summary>Set Variable action</summary>
    [ActionCategory("Category_General")]
    [ActionDescription("SetVariable_Name", "SetVariable_Description")]    
    public class SetVariableAction : ActionBase, IAction
    {
        private Dictionary<string, object> variablesToSet = new Dictionary<string, object>();

        /// <summary>
        /// Gets the expense of action
        /// </summary>
        public override ActionExpense Expense
        {
            get
            {
                return ActionExpense.Low;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Action supports Fail
        /// </summary>
        public override bool SupportsFail
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether Action supports timeout
        /// </summary>
        public override bool SupportsTimeout
        {
            get { return false; }
        }

        /// <summary>Initializes a new instance of the SetVariableAction class.</summary>
        /// <param name="parameters">Action that has a parameter field</param>
        public SetVariableAction(Dictionary<string, object> parameters)
        {
            // Every parameter entry is treated as a variable to set; this keeps a reference to the
            // caller's dictionary, not a copy.
            this.variablesToSet = parameters;
            this.ParseParameters(parameters);
        }
        
        /// <summary>
        /// Builds Execution function delegate
        /// </summary>
        /// <returns>Execution function delegate</returns>
        protected override Func<Linking.IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return context =>
            {
                this.ValidateParameters(context, true);

                foreach (var customVar in this.variablesToSet)
                {
                    // Each value is turned into a string and resolved as a StringActionVariable,
                    // so any bindings in it are resolved against the context.
                    if (customVar.Value != null)
                    {
                        context.SetSessionVariable(customVar.Key, new StringActionVariable(customVar.Value.ToString()).GetValue(context));
                    }
                    else
                    {
                        // A null value writes null for the key instead of skipping it.
                        context.SetSessionVariable(customVar.Key, null);
                    }
                }

                // Nothing here awaits, so a completed task is returned.
                return Task.FromResult( ActionResult.Success());
            };
        }
    }
}
