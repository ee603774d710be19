/*
 * Pairs an action with its execution delegate and links it to further nodes through Then, Fail and
 * Always, forming the tree that a plan starts from.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Linking
{
	public class ExecutableAction : IExecutableAction
	{
		public Func<IActionContext, Task<Actions.ActionResult>> Action
		{
			get;
			private set;
		}

		public IExecutableAction Then
		{
			get;
			set;
		}

		public IExecutableAction Fail
		{
			get;
			set;
		}

        public IExecutableAction Always
        {
            get;
            set;
        }

		public Type ActionType
		{
			get;
			internal set;
		}

		public ActionExpense Expense
		{
			get;
			private set;
		}

		public IAction UnderlyingAction
		{
			get;
			private set;
		}

		public ExecutableAction(IAction action, Func<IActionContext, Task<Actions.ActionResult>> actionFunc)
		{
			Action = actionFunc;
			// The type and expense are read from the action once, at construction.
			ActionType = action.GetType();
			this.UnderlyingAction = action;
			Expense = action.Expense;
		}
    }
}
