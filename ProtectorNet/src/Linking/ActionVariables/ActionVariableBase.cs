/*
 * Resolves the placeholders that action variables may hold in place of literal values.
 * @{LastResult.X}, @{Session.X} and @{Trigger.X} are looked up in the IActionContext and either
 * spliced into a string or returned as a single object. @[...] blocks are run as JavaScript
 * through Jint and replaced by their result. Derived variables test stored text with IsExpression
 * and call these resolving helpers when a value is asked for.
 */
using System;
using System.Text.RegularExpressions;
using Jint;

namespace ProtectorNet.Linking.ActionVariables
{
    public abstract class ActionVariableBase
    {
        protected bool IsExpression(string val)
        {
            // The match is unanchored, so a placeholder anywhere in the text counts.
            return Regex.Match(val, variableExpression).Success || Regex.Match(val, extendedExpression).Success;
        }

        protected bool IsExtendedExpression(string val)
        {
            return Regex.Match(val, extendedExpression).Success;
        }

        protected string GetExtendedExpressionAsString(IActionContext context, string expression)
        {
            string result = expression;
            MatchCollection expMatches = Regex.Matches(expression, extendedExpression);
            for (int i = 0; i < expMatches.Count; i++)
            {
                Match match = expMatches[i];
                // The leading "@[" and the final "]" are dropped, so "@[1+2]" yields the script
                // "1+2".
                string exp = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);
                string static_result = null;
                try
                {
                    // A fresh engine for each block means that blocks share no script state.
                    var engine = new Engine();
                    static_result = engine.Execute(exp).GetCompletionValue().ToString();
                }
                catch
                {
                    //ignore
                }
                // A failing script leaves static_result null, so its block is removed from the
                // text. A working one is spliced in, so "Total @[1+2]" becomes "Total 3".
                result = result.ReplaceFirst(match.Value, static_result == null ? string.Empty : static_result);
            }
            return result;
        }

        protected T GetExpressionAsObject<T>(IActionContext context, string expression)
            where T : class
        {
            // Null, empty or placeholder-free text yields null rather than an error.
            if (String.IsNullOrEmpty(expression))
            {
                return default(T);
            }

            MatchCollection matches = Regex.Matches(expression, variableExpression);
            if (matches.Count == 0)
            {
                return default(T);
            }
            if (matches.Count > 1)
            {
                // Only one placeholder can become an object, and any text around it is ignored.
                throw new InvalidOperationException(String.Format("Invalid expression {0} for object translation. Object materialization is limtied to a single variable in an expression", expression));
            }

            var match = matches[0];
            // "@{Session.User}" becomes "Session.User".
            string varName = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);

            object value = null;
            // As in the string path, the prefix is removed before the name is passed to the context.
            if (varName.StartsWith("LastResult."))
            {
                value = context.GetLastResultVariable(varName.Substring("LastResult.".Length));
            }
            else if (varName.StartsWith("Session."))
            {
                value = context.GetSessionVariable(varName.Substring("Session.".Length));
            }
            else if (varName.StartsWith("Trigger."))
            {
                value = context.GetTriggerVariable(varName.Substring("Trigger.".Length));
            }

            // An unknown prefix or a missing variable gives null, and a value of another type
            // makes the cast throw InvalidCastException.
            if (value != null)
            {
                return (T)value;
            }

            return default(T);
        }

        protected string GetExpressionAsString(IActionContext context, string expression, bool wrapStringInQuotes = false, int recursionDepth = 0)
        {
            // This pattern matches "-12" and "3.5" and also the empty string, so such values are
            // never quoted.
            var isNumericRegex = new Regex(@"^-?\d*(\.\d+)?$");

            // Depths 0 to 3 substitute, so at most four passes run before the text is returned as
            // it stands.
            if (recursionDepth > Max_Recursion_Depth)
            {
                //max depth reached.. abort
                return expression;
            }

            string result = expression;
            MatchCollection matches = Regex.Matches(expression, variableExpression);
            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                string varName = match.Groups[0].Value.Substring(2, match.Groups[0].Value.Length - 3);
                if (varName.StartsWith("LastResult."))
                {
                    varName = varName.Substring("LastResult.".Length);
                    object value = context.GetLastResultVariable(varName);
                    // With wrapStringInQuotes, a non-numeric string such as abc is inserted as
                    // 'abc' while "42" stays bare. A null value removes the placeholder
                    // altogether.
                    if (value != null && value is string &&  wrapStringInQuotes && !isNumericRegex.Match(value as string).Success)
                        value = "'" + value.ToString() + "'";
                    result = result.ReplaceFirst(match.Value, value == null ? string.Empty : value.ToString());
                }
                else if (varName.StartsWith("Session."))
                {
                    varName = varName.Substring("Session.".Length);
                    object value = context.GetSessionVariable(varName);
                    if (value != null && value is string && wrapStringInQuotes && !isNumericRegex.Match(value as string).Success)
                        value = "'" + value.ToString() + "'";
                    result = result.ReplaceFirst(match.Value, value == null ? string.Empty : value.ToString());
                }
                else if (varName.StartsWith("Trigger."))
                {
                    varName = varName.Substring("Trigger.".Length);
                    object value = context.GetTriggerVariable(varName);
                    if (value != null && value is string && wrapStringInQuotes && !isNumericRegex.Match(value as string).Success)
                        value = "'" + value.ToString() + "'";
                    result = result.ReplaceFirst(match.Value, value == null ? string.Empty : value.ToString());
                }
            }
            //evaluate the result to see if the variables had other expressions that needed to be substituted
            if (IsExpression(result))
            {
                result = GetExpressionAsString(context, result, wrapStringInQuotes, recursionDepth + 1);
            }
            return result;
        }

        /// <summary>
        /// Matches "@{", then letters, digits, whitespace, dots and square brackets, then one or
        /// more "}", as in "@{Trigger.Id}".
        /// </summary>
        public const string variableExpression = @"\@\{(?<VariableName>[A-Za-z0-9\s\.\[\]]{0,})\}+";
        public const string extendedExpression = @"\@\[(?<Expression>(?:(?!\@\[)[A-Za-z0-9\,\.\[\]\""\+\-\*\/\}\{\@-_\)\(\:\;\&\=\|\!\%\<\>\'\s*]){0,})\]+";
        /// <summary>
        /// The number of further substitution passes GetExpressionAsString allows after the first
        /// one.
        /// </summary>
        public const int Max_Recursion_Depth = 3;
    }

}
