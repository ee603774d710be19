/*
 * Fans an action tree out over several results. Each result gets its own cloned context and a
 * rebuilt copy of the tree, returned together as a pair.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Actions;

namespace ProtectorNet.Linking.Util
{
	public static class ActionTreeHelper
	{
		public static IEnumerable<Tuple<IActionContext, IExecutableAction>> CloneFromLastResultCollection(this IExecutableAction original, IActionContext origContext, params IActionResult[] lastResults)
		{
			var items = new List<Tuple<IActionContext, IExecutableAction>>();
			// No results give an empty list. The underlying action objects are shared across
			// copies; only the executable nodes and their delegates are new.
			foreach (var lr in lastResults)
			{
				var ctx = origContext.Clone(lr);
				var exec = original.UnderlyingAction.ToExecutable();
				Copy(original, exec);
				
				items.Add(new Tuple<IActionContext, IExecutableAction>(ctx, exec));
			}
			
			return items;
		}

		static void Copy(IExecutableAction orig, IExecutableAction clone)			
		{
			// Mirrors the Then, Fail and Always links of the original recursively, rebuilding each
			// child from its underlying action.
			if (orig.Then != null)
			{
				var execThen = orig.Then.UnderlyingAction.ToExecutable();
				clone.Then = execThen;
				Copy(orig.Then, clone.Then);
			}
			
			if (orig.Fail != null)
			{
				var execFail = orig.Fail.UnderlyingAction.ToExecutable();
				clone.Fail = execFail;
				Copy(orig.Fail, clone.Fail);
			}
			
			if (orig.Always != null)
			{
				var execAlways = orig.Always.UnderlyingAction.ToExecutable();
				clone.Always = execAlways;
				Copy(orig.Always, clone.Always);
			}
		}
	}
}
