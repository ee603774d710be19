/*
 * Base for linking actions. A subclass supplies its execution delegate and capability flags, and
 * the base validates the subclass's public properties and turns the action into an executable
 * node. Callers bind parameters with ParseParameters, check them against a context with
 * ValidateParameters, then call ToExecutable. IsValid reflects the results of the most recent
 * validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.ActionVariables;

namespace ProtectorNet.Linking
{
	public abstract class ActionBase : IAction
	{
		private int timeout;
		public ActionBase()
		{
			ValidationResults = new List<ValidationResult>();	
		}

		public ActionBase(Dictionary<string, object> parameters)
		{
			ValidationResults = new List<ValidationResult>();	
		}

		public abstract bool SupportsTimeout { get; }		
		public abstract ActionExpense Expense { get; }
		public abstract bool SupportsFail{ get; }
		
		public bool IsValid
		{
			get
			{
				// True when every stored result equals ValidationResult.Success, so an empty list,
				// as before any validation, counts as valid.
				return !ValidationResults.Where(a => a != ValidationResult.Success).Any();
			}
		}

		public IEnumerable<ValidationResult> ValidationResults { get; protected set; }
		
		public int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}

		public virtual bool SupportsSuccess
		{
			get
			{
				// By default an action that reports it can fail also reports it can succeed,
				// unless a subclass overrides this.
				return SupportsFail;
			}
		}

		public ActionVariables.IActionBinder ActionBinder
		{
			get
			{
				// A new binder is built on each read.
				return new ActionVariables.ActionBinder();
			}
		}
		
		public virtual void ValidateParameters(IActionContext context, bool throwException = true)
		{
			var list = new List<ValidationResult>();

			foreach (var prop in this.GetType().GetProperties())
			{
				object value = null;
				// Action variable properties are resolved against the context, so the validation
				// attributes check the runtime value and not the variable object.
				if (prop.PropertyType == typeof(StringActionVariable))
				{
					value = ((dynamic)prop.GetValue(this, null)).GetValue(context);
				}	
				else if (prop.PropertyType.IsGenericType && typeof(PrimitiveActionVariable<>) == prop.PropertyType.GetGenericTypeDefinition())
				{
					value = ((dynamic)prop.GetValue(this, null)).GetValue(context);
				}
				else
					value = prop.GetValue(this, null);
				
				var validationAttributes = prop.GetCustomAttributes<ValidationAttribute>();

				Validator.TryValidateValue(value, new ValidationContext(this, null, null)
				{
					MemberName = prop.Name
				}, list, validationAttributes);
			}

			ValidationResults = list;

			if (throwException)
			{
				// Only non-success entries go into the exception, and ValidationResults has
				// already been replaced before it is thrown.
				if (list.Where(a => a != ValidationResult.Success).Any())
					throw new ActionValidationException(list.Where(a => a != ValidationResult.Success).ToList());
			}
		}

		protected abstract Func<IActionContext, Task<ActionResult>> BuildExecutionFunction();

		public IExecutableAction ToExecutable()
		{
			// Each call builds a fresh execution delegate, so repeated calls give independent
			// nodes.
			return new ExecutableAction(this, BuildExecutionFunction());
		}

		public virtual void ParseParameters(Dictionary<string, object> parameterDefs)
		{
			ActionBinder.Bind(this, parameterDefs);
		}
	}
}
