/*
 * Applies a list of named value changes to an object's properties through reflection, as a partial
 * update. Bind looks up each change among the properties marked with
 * SupportsModelBindingAttribute, runs any caller-supplied check for that property, then picks a
 * Handle method by the property's type, which converts the raw value and sets it. Changes are
 * applied one at a time in the order given. An unknown name, a failed check, an unsupported type
 * or text that won't parse throws and stops the loop, and the earlier changes stay set on the
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ProtectorNet.Db.ModelBinder
{
    /// <summary>
    /// Pairs a property selector with a validation delegate. Bind uses the selector only to read
    /// the property's name and match it against each change.
    /// </summary>
    public class ModelBinderCustomCheck<T>
    {
        public Expression<Func<T, object>> Property { get; set; }
        public ValidCheck ValidityCheck { get; set; }
        /// <summary>
        /// Private, so instances can only be made through Create.
        /// </summary>
        private ModelBinderCustomCheck() { }

        public static ModelBinderCustomCheck<T> Create(Expression<Func<T, object>> property, ValidCheck validityCheck)
        {
            return new ModelBinderCustomCheck<T>
            {
                Property = property,
                ValidityCheck = validityCheck,
            };
        }

        /// <summary>
        /// Bind calls this with its context argument (which defaults to null), the model, the
        /// matched property and the change's raw, unconverted value. Any result other than
        /// ValidationResult.Success makes Bind throw InvalidPropertyValidationException.
        /// </summary>
        public delegate ValidationResult ValidCheck(MainDatabaseContext context, T record, PropertyInfo property,
            object value);
    }

    public static class ModelBinder
    {
        public static void Bind<T>(this T model, IEnumerable<PatchPropertyUpdate> changes,MainDatabaseContext context=null,params ModelBinderCustomCheck<T>[] customChecks)
        {
            // Filters by the model's runtime type, not by T. The filter is a deferred query, so
            // the attribute test runs again for every change. A name outside this set throws
            // InvalidPropertySpecifiedException even if the class has that property.
            var props = model.GetType().GetProperties().Where(a=>a.GetCustomAttributes(typeof(SupportsModelBindingAttribute), true).Any());
            foreach (var change in changes)
            {
                var prop = props.Where(a => a.Name == change.Name).FirstOrDefault();
                if (prop == null)
                {
                    throw new InvalidPropertySpecifiedException(change.Name);
                }
                var type = prop.PropertyType;
                // A selector such as a => a.Name has a MemberExpression body. For a value-type
                // property such as a => a.Id, the conversion to object wraps the member in a
                // UnaryExpression, so the operand is unwrapped first. Only the first check whose
                // name matches is used.
                var customCheck = customChecks.Where(a=>a.Property.Body is MemberExpression ? ((MemberExpression)a.Property.Body).Member.Name == change.Name : (((UnaryExpression) a.Property.Body).Operand as MemberExpression).Member.Name == change.Name).FirstOrDefault();
                if (customCheck != null)
                {
                    // The check runs before any conversion, so it sees the value as sent. If it
                    // fails, Bind throws before this property is changed.
                    var validResult = customCheck.ValidityCheck.Invoke(context, model, prop, change.Value);
                    if (validResult != ValidationResult.Success)
                    {
                        throw new InvalidPropertyValidationException(validResult);
                    }
                }

                // Each supported type matches both its plain and its nullable form. The handler
                // then decides, per form, what a null value means.
                if (type == typeof(DateTime) || type == typeof(DateTime?))
                {
                    HandleDateTime(model, prop, change);
                }

                else if (type == typeof(short) || type == typeof(short?))
                {
                    HandleInt16(model,prop,change);
                }

                else if (type == typeof(int) || type == typeof(int?))
                {
                    HandleInt32(model, prop, change);
                }

                else if (type == typeof(long) || type == typeof(long?))
                {
                    HandleInt64(model, prop, change);
                }

                else if (type == typeof(string))
                {
                    HandleString(model, prop, change);
                }

                else if (type == typeof(char) || type == typeof(char?))
                {
                    HandleChar(model, prop, change);
                }

                else if (type == typeof(bool) || type == typeof(bool?))
                {
                    HandleBool(model, prop, change);
                }
                else if (type == typeof(byte) || type == typeof(byte?))
                {
                    HandleByte(model, prop, change);
                }
                else if ((Nullable.GetUnderlyingType(type) ?? type).IsEnum)
                {
                    HandleEnum(model, prop, change);
                }
                else
                {
                    throw new InvalidPropertyTypeSpecifiedException(change.Name, type);
                }
            }
        }

        private static void HandleEnum(object model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            //As We know it is an enum casting to it is okay
            var enumType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            int value;
            // Numeric text such as "2" becomes the enum value 2, whether or not a member with that
            // value is defined. Other text is parsed as a member name by Enum.Parse, which throws
            // if no name matches.
            if (int.TryParse(change.Value.ToString(), out value))
            {
                prop.SetValue(model, Enum.ToObject(enumType, value));
            }
            else
            {
                prop.SetValue(model, Enum.ToObject(enumType,Enum.Parse(enumType,change.Value.ToString())));
            }
        }

        private static void HandleByte(object model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (prop.PropertyType == typeof (byte?) && change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            // For a non-nullable byte, a null value becomes 0. Other text must be a byte from 0 to
            // 255, or Parse throws.
            byte value = change.Value == null ? (byte)0 : byte.Parse(change.Value.ToString());
            prop.SetValue(model, value);
        }

        private static void HandleBool<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (prop.PropertyType == typeof(bool?) && change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            // A null value on a non-nullable bool becomes false. Text must be "true" or "false" in
            // any letter case, as bool.Parse accepts.
            bool value = change.Value == null ? false : bool.Parse(change.Value.ToString());
            prop.SetValue(model, value);
        }

        private static void HandleChar<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (prop.PropertyType == typeof (char?) && change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            // A null value on a non-nullable char becomes '\0'. char.Parse accepts only text of
            // exactly one character, so "ab" or "" throws.
            char value = change.Value == null ? (char)0 : char.Parse(change.Value.ToString());
            prop.SetValue(model, value);
        }

        private static void HandleString<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            var value = change.Value == null ? null : change.Value.ToString();
            // Only non-empty text is trimmed, so null stays null and whitespace-only text becomes
            // empty.
            if (!String.IsNullOrEmpty(value))
            {
                value = value.Trim();
            }
            prop.SetValue(model, value);
        }

        private static void HandleInt64<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (prop.PropertyType == typeof (long?) && change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            // A null value gets no default here: a non-nullable long needs non-null text that
            // long.Parse accepts under the current culture.
            long value = long.Parse(change.Value.ToString());
            prop.SetValue(model, value);
        }

        private static void HandleInt32<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (prop.PropertyType == typeof(int?) && change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            // As with long, a non-nullable int needs text that parses; a value outside the int
            // range makes int.Parse throw.
            int value = int.Parse(change.Value.ToString());
            prop.SetValue(model, value);
        }

        private static void HandleInt16<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            if (prop.PropertyType == typeof(short?) && change.Value == null)
            {
                prop.SetValue(model, null);
                return;
            }
            // A value outside -32768 to 32767 makes short.Parse throw.
            short value = short.Parse(change.Value.ToString());
            prop.SetValue(model, value);
        }

        /// <summary>
        /// Keeps date and time to the second, drops milliseconds and marks the result UTC. Text
        /// carrying a UTC marker or an offset is converted to UTC; other text is taken as UTC
        /// without converting it. For DateTime?, null or unparsable text clears the value; for
        /// DateTime, bad text throws.
        /// </summary>
        private static void HandleDateTime<T>(T model, PropertyInfo prop, PatchPropertyUpdate change)
        {
            DateTime result = new DateTime();
            if (prop.PropertyType == typeof(DateTime?))
            {
                // Text is read with the current culture's date formats, so the same string can
                // parse differently depending on the thread's culture.
                if (change.Value == null || DateTime.TryParse(change.Value.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal, out result) == false)
                {
                    prop.SetValue(model, null);
                    return;
                }
            }
            else
            {
                result = DateTime.Parse(change.Value.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal);
            }
            // Rebuilding the value from its parts drops the fraction of a second, so 12:34:56.789
            // becomes 12:34:56, and sets Kind to Utc.
            prop.SetValue(model, new DateTime(result.Year, result.Month, result.Day, result.Hour, result.Minute, result.Second, DateTimeKind.Utc));
        }
    }

    /// <summary>
    /// This attribute marks a property that may be updated by ModelBinder.Bind
    /// </summary>
    public class SupportsModelBindingAttribute:Attribute
    {
    }
}
