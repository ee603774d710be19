/*
 * Acts as a condition gate in a linking sequence. It succeeds when the bound Boolean expression is
 * true; otherwise it returns a silent error result that quotes the expression text.
 */
namespace ProtectorNet.Linking.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using ProtectorNet.Linking.ActionVariables;

    [ActionCategory("Category_General")]
    [ActionDescription("If_Name", "If_Description")]
    public class IfAction : ActionBase
    {
        public override ActionExpense Expense { get { return ActionExpense.Low; } }
        public override bool SupportsFail { get { return true; } }
        public override bool SupportsTimeout { get { return false; } }

        [Required]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [ActionDescription("If_Expression_Name", "If_Expression_Description")]
        public PrimitiveActionVariable<Boolean> Expression { get; set; }

        public IfAction(Dictionary<string, object> parameters) : base(parameters)
        {
            Expression = new PrimitiveActionVariable<bool>(false);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return context =>
            {
                // Trim to be agnostic to the way it's written before (old saves)
                // Any number of options:  '@[true]', '[true]', 'true'
                if (!Expression.ToString().StartsWith("@["))
                {
                    // A bare value is wrapped, so 'true' becomes '@[true]' and every later read
                    // sees the '@[...]' form.
                    Expression.SetValue("@[" + Expression.ToString() + "]");
                }

                string expressionValueString = Expression.ToString();
                // Substring(2, Length - 3) drops the leading '@[' and the trailing ']'. For '@[x >
                // 1]' (length 8), it takes 5 characters from index 2, giving 'x > 1'.
                var expressionVariableValue = new StringActionVariable(expressionValueString.Substring(2, expressionValueString.Length - 3));

                this.ValidateParameters(context, true);
                // The Boolean is read only after ValidateParameters. Nothing here is awaited, so
                // each result is wrapped with Task.FromResult.
                if (Expression.GetValue(context))
                    return Task.FromResult(ActionResult.Success());
                else
                {
                    var errorResult = ActionResult.Error(new Exception(String.Format("Condition Not Matched. {0}", expressionVariableValue.GetValue(context))));
                    // An unmet condition still produces an error result, but that result is
                    // flagged with ErrorIsSilent.
                    errorResult.ErrorIsSilent = true;
                    return Task.FromResult(errorResult);
                }
            };
        }
    }
}
