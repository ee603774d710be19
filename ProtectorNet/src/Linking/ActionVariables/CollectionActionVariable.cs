/*
 * Holds a collection action variable in one of two modes: a literal sequence of T, or an
 * unresolved @{...} placeholder kept as text. The isExpression flag says which of value and
 * expression is live, and every SetValue overload sets all three fields together. String input is
 * routed through IsExpression, and text that is not an expression is parsed as a bracketed,
 * comma-separated list using T's TypeConverter. GetValue resolves the placeholder against the
 * context on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace ProtectorNet.Linking.ActionVariables
{
    public class CollectionActionVariable<T> : ActionVariableBase, IEnumerable, IActionVariable<IEnumerable<T>, IEnumerable<T>>
    {
        private string expression;
        private IEnumerable<T> value;
        private bool isExpression;

        public CollectionActionVariable()
        {
            this.isExpression = false;
            this.value = null;
            this.expression = null;
        }

        /// <summary>
        /// When val is null, the variable simply holds a null sequence.
        /// </summary>
        public CollectionActionVariable(IEnumerable<T> val = null)
        {
            this.isExpression = false;
            this.value = val;
        }

        public CollectionActionVariable(string val)
        {
            if (IsExpression(val))
            {
                this.value = null;
                this.expression = val;
                this.isExpression = true;
            }
            else
            {
                this.value = ParseStringAsEmumerable(val);
                this.expression = null;
                this.isExpression = false;
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration has no context to resolve a placeholder with, so expression mode and a
            // null value both enumerate as empty.
            if (isExpression || value == null)
                return new List<T>().GetEnumerator();
            else
                return value.GetEnumerator();
        }

        public virtual IEnumerable<T> GetValue(IActionContext context)
        {
            if (isExpression)
                return GetEnumerableVariable(context);
            else
                return value;
        }

        public virtual void SetValue(IEnumerable val)
        {
            // This throws InvalidCastException unless val already implements IEnumerable<T>.
            // ActionBinder builds a List<T> of the element type for this call.
            this.value = (IEnumerable<T>)val;
            this.expression = null;
            this.isExpression = false;
        }

        public virtual void SetValue(IEnumerable<T> val)
        {
            this.value = val;
            this.expression = null;
            this.isExpression = false;
        }

        public virtual void SetValue(string val)
        {
            if (IsExpression(val))
            {
                this.value = null;
                this.expression = val;
                this.isExpression = true;
            }
            else
            {
                this.value = ParseStringAsEmumerable(val);
                this.expression = null;
                this.isExpression = false;
            }
        }

        private IEnumerable<T> ParseStringAsEmumerable(string val)
        {
            if (string.IsNullOrEmpty(val))
                return new T[] { };
            // Text without surrounding brackets, such as "a,b", becomes a single item.
            if (!(val.StartsWith("[") && val.EndsWith("]")))
                return new T[] { ConvertObjectToType(val) }; //if val doesnt match an array expression then return it as a single value array

            val = val.Substring(1, val.Length - 2); //removes the [ and ]
            if (val.Length == 0)
                return new T[] { };
            // Items are split on commas and are not trimmed. For T of int, "[1,2,3]" gives 1, 2
            // and 3, and "[]" gives an empty array.
            string[] list = val.Split(new char[] { ',' });
            List<T> result = new List<T>();
            foreach (string listItem in list)
            {
                result.Add(ConvertObjectToType(listItem));
            }
            return result;
        }

        private T ConvertObjectToType(object obj)
        {
            // ConvertFrom throws when the converter can't turn the text into T.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
            {
                return (T)converter.ConvertFrom(obj);
            }
            return default(T);
        }

        private IEnumerable<T> GetEnumerableVariable(IActionContext context)
        {
            IEnumerable<T> def_val_results = new List<T>();
            MatchCollection expMatches = Regex.Matches(expression, variableExpression);
            if (!isExpression || string.IsNullOrEmpty(expression) || expMatches.Count < 1)
                return def_val_results;
            // Only the first placeholder is used: "@{" and every "}" are removed, so
            // "@{Session.Items}" becomes "Session.Items".
            string varName = expMatches[0].Groups[0].Value.Replace("@{", "").Replace("}", "");
            if (isExpression && varName.StartsWith("LastResult."))
            {
                varName = varName.Replace("LastResult.", "");
                object current_val = context.GetLastResultVariable(varName);
                if (current_val == null)
                    return def_val_results;
                // A value is returned only when it already implements IEnumerable<T>, such as a
                // List<T> or a T[]; otherwise the empty list comes back.
                if (typeof(IEnumerable<T>).IsAssignableFrom(current_val.GetType()))
                    return (IEnumerable<T>)current_val;
            }
            else if (varName.StartsWith("Session."))
            {
                varName = varName.Replace("Session.", "");
                object current_val = context.GetSessionVariable(varName);
                if (current_val == null)
                    return def_val_results;
                if (typeof(IEnumerable<T>).IsAssignableFrom(current_val.GetType()))
                    return (IEnumerable<T>)current_val;
            }
            // Any other prefix, Trigger included, also gives the empty list.
            return def_val_results;
        }
    }
}
