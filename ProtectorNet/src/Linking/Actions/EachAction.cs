/*
 * Turns a bound collection into one branch per element, so that the rest of the flow runs once for
 * each item. Execution reads Items from the context and fails when it is null or has no elements.
 * Otherwise it wraps each element in an EachActionResult that carries the element and its
 * zero-based position. All of these go back as a single branching success. The work is synchronous
 * and wrapped in a completed task, which is also why no timeout is offered.
 */
using Newtonsoft.Json;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_General")]
    [ActionDescription("Each_Name", nameof(ProtectorNet.Resources.LinkingResources.Each_Description))]
    public class EachAction : ActionBase
    {
        public override ActionExpense Expense { get { return ActionExpense.Low; } }

        public override bool SupportsFail { get { return true; } }

        public override bool SupportsTimeout { get { return false; } }
        public override bool SupportsSuccess { get { return true; } }

        [Required]
        [SupportsBinding]
        [ParameterPriority(1)]
        [ActionDescription("Each_Items_Name", nameof(ProtectorNet.Resources.LinkingResources.Each_Items_Description))]
        public virtual CollectionActionVariable<Object> Items { get; set; }

        public EachAction(Dictionary<string, object> parameters) : base(parameters)
        {
            // Items gets a value before ParseParameters runs, so the property is never null when
            // parsing starts.
            Items = new CollectionActionVariable<Object>();
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (context) =>
            {
                ValidateParameters(context);
                var items = Items.GetValue(context);
                // An empty collection is reported as an error rather than as a success with no
                // branches.
                if (items == null || items == null || (items as IEnumerable<object>).Cast<object>().Count() == 0)
                {
                    return Task.FromResult<ActionResult>(ActionResult.Error(new Exception(ProtectorNet.Resources.LinkingResources.Error_NoItemsFound)));
                }
                var branchItems = new List<IActionResult>();
                int i = 0;
                // The collection is enumerated a second time here, after the count above. For
                // items [a, b, c] this builds three results: (a, 0), (b, 1) and (c, 2).
                foreach (var item in items)
                {
                    branchItems.Add(new EachActionResult()
                    {
                        Item = item,
                        Index = i
                    });
                    i++;
                }
                // The results keep the source order, and each one carries its own index.
                return Task.FromResult<ActionResult>(ActionResult.SuccessWithBranching(branchItems.ToArray()));
            };
        }
    }

    /// <summary>
    /// One branch's payload: the element, and its position in the source collection.
    /// </summary>
    public class EachActionResult : IActionResult
    {
        public object Item { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// Index comes first here, while the object-initializer form above sets the same two
        /// properties by name.
        /// </summary>
        public EachActionResult(int index, object item)
        {
            this.Item = item;
            this.Index = index;
        }

        public EachActionResult()
        {
        }
    }
}
