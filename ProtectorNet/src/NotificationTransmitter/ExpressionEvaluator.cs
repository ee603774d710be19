/*
 * Turns a text template into a function that renders it against an ExternalNotification. Text
 * without braces comes back unchanged. Otherwise SplitIntoPieces cuts the template once into
 * literal and placeholder pieces, and the returned function walks them on each call. A placeholder
 * names a readable property, matched regardless of case against the array the constructor caches,
 * and may add "::" and a DateTime format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace ProtectorNet.NotificationTransmitter
{
    public class ExpressionEvaluator: IExpressionEvaluator
    {
        /// <summary>
        /// Read once here and shared by every function that Evaluate returns.
        /// </summary>
        private PropertyInfo[] properties = null;
        private string[] propertyNames = null;
        public ExpressionEvaluator()
        {
            properties = typeof(ExternalNotification).GetProperties().Where(a => a.CanRead).ToArray();
            propertyNames = properties.Select(a => a.Name).ToArray();
        }

        public bool IsExpression(string expression)
        {
            // Only checks that both braces occur somewhere, in any order, so "}{" also takes the
            // piece-splitting path.
            if (expression.Contains("{") && expression.Contains("}"))
                return true;
            else
                return false;
                
        }
        public Func<ExternalNotification, string> Evaluate(string expression)
        {
            if (!IsExpression(expression))
            {
                return (exp) => { return expression; };
            }
            else
            {
                // Splitting happens once per template, not once per notification, so the closure
                // only looks up properties and appends text.
                var pieces = SplitIntoPieces(expression);
                return (exp) =>
                {
                    var sb = new StringBuilder();
                    foreach (var piece in pieces)
                    {
                        if(piece.Item2)
                        {
                            // Example: "Date::yyyy-MM-dd" gives ["Date", "yyyy-MM-dd"], while "{}"
                            // gives no entries and renders nothing.
                            var split = piece.Item1.Split(new[]{"::"}, StringSplitOptions.RemoveEmptyEntries);
                            if (split.Length == 0)
                            {
                                continue;
                            }
                            // A name that matches no property, such as {Foo}, adds nothing to the
                            // output.
                            var prop = properties.Where(a => string.Equals(split[0], a.Name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                            if (prop == null)
                            {
                                continue;
                            }
                            if(Object.Equals(prop.PropertyType, typeof(DateTime)))
                            {
                                var date = (DateTime)prop.GetValue(exp, null);
                                // Only the second segment is used as the format, and any later
                                // "::" segments are ignored.
                                if(split.Count() > 1)
                                {
                                    try
                                    {
                                        sb.Append(date.ToString(split[1]));
                                    }
                                    catch
                                    {
                                        // An invalid format string is replaced by this marker, so
                                        // one bad placeholder does not stop the rest of the text
                                        // from rendering.
                                        sb.Append("!--Error Parsing Date Format--!");
                                    }
                                }
                                else
                                {
                                    sb.Append(date.ToString());
                                }
                            }
                            else if(prop.PropertyType.IsPrimitive)
                            {
                                var str = prop.GetValue(exp, null);
                                sb.Append( (str).ToString());
                            }
                            else
                            {
                                // Strings and every other non-primitive value, including Type and
                                // Category, are rendered with ToString, and null becomes an empty
                                // string.
                                var str = prop.GetValue(exp, null);
                                sb.Append(str == null ? "": str.ToString());
                            }
                        }
                        else
                        {
                            sb.Append(piece.Item1);
                        }
                    }

                    return sb.ToString();
                };
            }
            
        }

        /// <summary>
        /// Returns (text, isPlaceholder) pairs; for example, "Door {DoorName}!" gives ("Door ",
        /// false), ("DoorName", true) and ("!", false).
        /// </summary>
        private List<Tuple<string,bool>> SplitIntoPieces(string expression)
        {
            StringBuilder sb = new StringBuilder();
            bool expresison = false;
            var pieces = new List<Tuple<string, bool>>();
            // There is no escaping, and a '}' seen outside a placeholder is kept as ordinary text.
            foreach(var ch in expression)
            {
                if(ch == '{')
                {
                    // Every '{' flushes the pending text as a literal, even inside an open
                    // placeholder, so "{a{b}" gives literal "a" and placeholder "b".
                    pieces.Add(new Tuple<string, bool>(sb.ToString(), false));
                    sb.Clear();
                    expresison = true;
                }
                else if(ch == '}' && expresison)
                {
                    pieces.Add(new Tuple<string, bool>(sb.ToString(), true));
                    sb.Clear();
                    expresison = false;
                }
                else
                    sb.Append(ch);
            }
            // Leftover text is always added as a literal, so an unclosed "{Date" renders as plain
            // "Date"; empty literals append nothing.
            pieces.Add(new Tuple<string, bool>(sb.ToString(), false));
            return pieces;
        }
    }
}
