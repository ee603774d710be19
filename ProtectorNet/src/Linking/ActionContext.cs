/*
 * Holds the per-run state that an action chain reads and writes: trigger values fixed at
 * construction, a thread-safe session variable store, the last action result and a cookie
 * container. Last-result lookups walk a dotted path through dictionaries, content wrappers, public
 * properties and indexed lists. Clone derives a context for a new result. It copies the session
 * and trigger values and shares the cookie container, tenant and plan.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Routing;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.ContentWrappers;
using ProtectorNet.Linking.Logging;

namespace ProtectorNet.Linking
{
	public class ActionContext: IActionContext
	{
		private CookieContainer commonCookieContainer = new CookieContainer();
		private ConcurrentDictionary<string, object> session = new ConcurrentDictionary<string, object>(); 
		private IActionResult lastResult;
		private Dictionary<string, object> trigger;
		
		public LogLevel Logging { get; set; }

		public ITenantConfig Tenant { get; private set; }
		
		public CookieContainer CommonContainer
		{
			get { return commonCookieContainer; }
		}

		public IExecutableActionPlan Plan { get; private set; }
		
		public int PartitionId { get; private set; }
		
		public ActionContext(ITenantConfig tenant, IExecutableActionPlan actionPlan, object triggerInfo, object initialVariables = null)
		{
			Tenant = tenant;
			trigger = new Dictionary<string, object>();
			Logging = LogLevel.Info;

			Plan = actionPlan;
			if (actionPlan != null)
				PartitionId = actionPlan.PartitionId;

			// Trigger info and initial variables may each be an IDictionary<string, object> or any
			// object whose public properties become entries. For example, new { OrderId = 7 }
			// gives the key OrderId with the value 7.
			if (triggerInfo != null)
			{
				if (triggerInfo is IDictionary<string, object>)
				{
					foreach (var val in triggerInfo as IDictionary<string, object>)
					{
						trigger.Add(val.Key, val.Value);
					}
				}
				else
				{
					foreach (var val in new RouteValueDictionary(triggerInfo))
					{
						trigger.Add(val.Key, val.Value);
					}
				}
			}

			if (initialVariables != null)
			{
				if (initialVariables is IDictionary<string, object>)
				{
					foreach (var val in initialVariables as IDictionary<string, object>)
					{
						SetSessionVariable(val.Key, val.Value);
					}
				}
				else
				{
					foreach (var val in new RouteValueDictionary(initialVariables))
					{
						SetSessionVariable(val.Key, val.Value);
					}
				}					
			}
		}

		public IActionContext Clone(object newLastResult)
		{
			var ctx = new ActionContext(Tenant, Plan, trigger, session.ToDictionary(a => a.Key, b => b.Value));
			// The cookie container is shared by reference, so cookies set through either context
			// are seen by both.
			ctx.commonCookieContainer = commonCookieContainer;
			
			if (newLastResult is IActionResult)
				ctx.lastResult = (IActionResult)newLastResult;
			else
				ctx.lastResult = new StubbedActionResult() { Item = newLastResult };

			ctx.Logging = Logging;

			ctx.session = new ConcurrentDictionary<string, object>(session.ToList());
			return ctx;
		}

		public void Reset()
		{
			// Trigger values and cookies survive a reset; only the session variables and the last
			// result are dropped.
			session = new ConcurrentDictionary<string, object>();
			lastResult = null;
		}

		public void SetSessionVariable(string key, object obj)
		{
			// Adds the key or replaces its value; the update delegate ignores the old value.
			session.AddOrUpdate(key, obj, (k, o1) =>
			{
				return obj;
			});
		}

		public object GetSessionVariable(string key)
		{
			if (!session.Keys.Contains(key))
				return null;
			return session[key];
		}

		public T GetSessionVariable<T>(string key) where T : struct
		{
			// A missing key yields default(T), for example 0 for int. A stored value must unbox to
			// exactly T, or the cast throws.
			if (!session.Keys.Contains(key))
				return default(T);
			return (T)session[key];
		}

		private object FindLastResultVariable(string[] variableNameSplit, int pos, object obj)
		{
			// Resolves one dot-separated segment per call, with pos indexing the current segment.
			// Running out of segments or meeting null yields null.
			if (obj == null || variableNameSplit.Length < pos + 1)
				return null;

			var curPropName = variableNameSplit[pos];

			// A trailing index such as Orders[2] selects element 2 of the member named Orders.
			var m = new Regex(@"\[[0-9]{1,}\]$").Match(curPropName);
			if (m.Success)
			{
				var adjPropName = curPropName.Replace(m.Value, "");
				var props = obj.GetType().GetProperties();
				
				object prop;
				if (obj is IDictionary<string, object>)
				{
					if (!(obj as IDictionary<string, object>).Keys.Contains(adjPropName))
						return null;
					
					prop = (obj as IDictionary<string, object>)[adjPropName];
				}
				else
				{
					// A content wrapper receives the whole remaining path, rejoined with dots,
					// instead of being walked further.
					if (obj is IContentWrapper) //pull value from catchall string dictionary
					{
						var catchallPath = string.Join(".", variableNameSplit.Skip(pos).ToArray());
						return ((IContentWrapper)obj).Get(catchallPath);
					}

					var propInfo = props.Where(a => a.Name == adjPropName).FirstOrDefault();
					if (propInfo == null)
						return null;
				
					prop = propInfo.GetValue(obj);
				}
				
				if (prop == null)
					return null;
				
				// Only IList values can be indexed. An index at or past Count, or a value that is
				// not a list, yields null.
				if (typeof (IList).IsAssignableFrom(prop.GetType()))
				{
					var arrInx = Convert.ToInt32(m.Value.Replace("[", "").Replace("]", ""));
					var list = (IList)prop;
					if (list.Count > arrInx)
					{
						if (pos + 1 == variableNameSplit.Length)
							return list[arrInx];
	
						return FindLastResultVariable(variableNameSplit, pos + 1, list[arrInx]);
					}
			
					return null;
				}

				return null;
			}

			if (obj is IDictionary<string, object>)
			{
				var dictObj = (IDictionary<string, object>)obj;
				if (!dictObj.Keys.Contains(curPropName))
					return null;

				if (pos + 1 == variableNameSplit.Length)
					return dictObj[curPropName];
	
				return FindLastResultVariable(variableNameSplit, pos + 1, dictObj[curPropName]);
			}
			
			if (obj is IContentWrapper) //pull value from catchall string dictionary
			{
				var catchallPath = string.Join(".", variableNameSplit.Skip(pos).ToArray());
				return ((IContentWrapper)obj).Get(catchallPath);
			}

			var p = obj.GetType().GetProperties().Where(a => a.Name == curPropName).FirstOrDefault();
			if (p == null)
				return null;
	
			if (pos + 1 == variableNameSplit.Length)
				return p.GetValue(obj, null);
	
			return FindLastResultVariable(variableNameSplit, pos + 1, p.GetValue(obj));
		}

		public object GetLastResultVariable(string key)
		{
			// Example: with a wrapped result, Item.Orders[1].Total reads Item, then element 1 of
			// Orders, then Total.
			return FindLastResultVariable(key.Split('.').ToArray(), 0, lastResult);
		}
		
		public T GetLastResultVariable<T>(string key) where T : struct
		{
			// Unlike the session getter, a missing path is not turned into default(T), because
			// unboxing null throws.
			return (T)FindLastResultVariable(key.Split('.').ToArray(), 0, lastResult);
		}

		public void SetLastResult(IActionResult results)
		{
			lastResult = results;
		}

		public object GetTriggerVariable(string variableName)
		{
			if (trigger != null && trigger.Keys.Contains(variableName))
				return trigger[variableName];
			return null;
		}
	}

	/// <summary>
	/// Wraps a value passed to Clone that is not an action result, so it can sit in the last-result
	/// slot.
	/// </summary>
	public class StubbedActionResult : IActionResult
	{
		public object Item { get; set; }
	}
}
