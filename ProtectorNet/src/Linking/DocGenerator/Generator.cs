/*
 * Builds editor documentation by reflecting over the assembly that defines IAction, turning each
 * concrete, non-hidden implementing type into an ActionDefinition. For each type, attributes
 * supply the description, category and warning, and a throwaway instance supplies the support
 * flags. Properties marked with SupportsBindingAttribute become parameter definitions, and a
 * sibling type named after the action plus "Result" supplies result variables. FormatTypeForJson
 * maps each CLR type to the editor type names held in the constants. Generate returns the
 * definitions ordered by category, then name.
 */
using ProtectorNet.Linking.Actions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Linking.DocGenerator
{
    /// <summary>
    /// This class generates the documentation for the editor
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// These strings are the type names the editor receives for parameters and result
        /// variables.
        /// </summary>
        private const string JSTYPE_NUMBER = "number";
        private const string JSTYPE_STRING = "string";
        private const string JSTYPE_BOOL = "boolean";
        private const string JSTYPE_DATE = "date";
        private const string JSTYPE_OBJECT = "object";
        private const string JSTYPE_ARRAY = "array";
        /// <summary>
        /// Placeholder filled with the enum's simple name, e.g. an enum Mode becomes "enum::Mode".
        /// </summary>
        private const string JSTYPE_ENUM = "enum::{0}";

        /// <summary>
        /// Generate documentation for the Linking-Editor
        /// </summary>
        /// <returns>Action definition array with all information</returns>
        public IEnumerable<ActionDefinition> Generate()
        {
            List<ActionDefinition> result = new List<ActionDefinition>();

            foreach (Type t in FindActionTypesInAssembly())
            {
                result.Add(this.ParseActionType(t));
            }

            // Sorting is by category first, so actions in the same category sit together,
            // alphabetical by name.
            return result.OrderBy(a => a.Category).ThenBy(a => a.Name);
        }

        /// <summary>
        /// Parse a single action type
        /// </summary>
        /// <param name="actionType">Action to parse</param>
        /// <returns>Corresponding documentation information</returns>
        private ActionDefinition ParseActionType(Type actionType)
        {
            ActionDefinition def = new ActionDefinition();

            // Type.Name carries no namespace, so the split normally returns the whole name.
            def.Name = actionType.Name.Split('.').Last();
            // Drops the last six characters, e.g. "SendMailAction" becomes "SendMail"; a type name
            // shorter than six characters makes Substring throw ArgumentOutOfRangeException.
            def.Name = def.Name.Substring(0, def.Name.Length - "Action".Length);

            if (actionType.GetCustomAttributes<ActionDescriptionAttribute>().Any())
            {
                ActionDescriptionAttribute a = actionType.GetCustomAttribute<ActionDescriptionAttribute>();

                def.Description = a.Description;
                def.Explanation = a.Explanation;
            }
            else
            {
                // Without ActionDescriptionAttribute the short name doubles as description and
                // Explanation stays unset.
                def.Description = def.Name;
            }

           
            def.Type = actionType;
            // Actions without a category attribute are grouped under "General"; the warning stays
            // null without ActionWarningAttribute.
            def.Category = actionType.GetCustomAttributes<ActionCategoryAttribute>().Any() ? actionType.GetCustomAttribute<ActionCategoryAttribute>().Category : "General";
            def.Warning = actionType.GetCustomAttributes<ActionWarningAttribute>().Any() ? actionType.GetCustomAttribute<ActionWarningAttribute>().WarningMessage : null;
           

            IAction act = null;
            // An instance is needed only to read the three support flags. A one-argument
            // dictionary constructor is preferred; otherwise a two-argument call with a null
            // second argument is tried, and Activator throws if neither shape exists. Any
            // constructor side effects run here.
            if (actionType.GetConstructor(new Type[] { typeof(Dictionary<string, object>) }) != null)
            {
                act = (IAction)Activator.CreateInstance(actionType, new object[] { new Dictionary<string, object>() });
            }
            else
            {
                act = (IAction)Activator.CreateInstance(actionType, new object[] { new Dictionary<string, object>(), null } );
            }
            def.SupportsFail = act.SupportsFail;
            def.SupportsTimeOut = act.SupportsTimeout;
            def.SupportsSuccess = act.SupportsSuccess;

            // Pairs every property with each of its attributes and keeps properties carrying an
            // attribute whose exact type is SupportsBindingAttribute, so subclasses of that
            // attribute do not count.
            IEnumerable<PropertyInfo> properties = actionType.GetProperties().SelectMany(prop => prop.GetCustomAttributes(true), (prop, a) =>
                new { prop = prop, a = a }
                ).Where(a =>
                    a.a.GetType() == typeof(SupportsBindingAttribute)
                ).Select(a => a.prop);


            List<ActionParameterDefinition> arr = new List<ActionParameterDefinition>();
            foreach (PropertyInfo prop in properties)
            {
                arr.Add(this.ParseActionParameter(prop));
            }

            // Lower priority values come first; within a priority, optional parameters (Required
            // false) precede required ones, then names sort alphabetically.
            def.Parameters = arr.OrderBy(a => a.Priority).ThenBy(a => a.Required).ThenBy(a => a.Name).ToList();

            // Null when no result type is found, leaving Result unset.
            Type type = this.FindActionResultDefinition(actionType);
            if (type != null)
            {
                def.Result = this.ParseActionResultDefinition(type);
            }

            return def;
        }

        /// <summary>
        /// Parse an ActionResult and create the doc-variant
        /// </summary>
        /// <param name="resultType">Type of the result</param>
        /// <returns>Documentation version of this result</returns>
        private ActionResultDefinition ParseActionResultDefinition(Type resultType)
        {
            ActionResultDefinition def = new ActionResultDefinition();
            def.Type = resultType;

            foreach (PropertyInfo prop in resultType.GetProperties())
            {
                // DescriptionAttribute is optional, so Description may be null.
                DescriptionAttribute d = prop.GetCustomAttribute<DescriptionAttribute>();
                def.Variables.Add(new ActionResultVariableDefinition()
                {
                    Name = prop.Name,
                    Description = d?.Description,
                    Type = FormatTypeForJson(prop.PropertyType)
                }
                   );
            }

            return def;
        }

        /// <summary>
        /// Get the assumed type for the actionResult of that action
        /// </summary>
        /// <param name="actionType">The type of the action</param>
        /// <returns>The result type</returns>
        private Type FindActionResultDefinition(Type actionType)
        {
            string[] split = actionType.ToString().Split('.');
            string actionName = split.Last();
            // Appends "Result" to the full action name, e.g. SendMailAction in
            // ProtectorNet.Linking.Actions leads to
            // ProtectorNet.Linking.Actions.SendMailActionResult. Type.GetType with a name lacking
            // an assembly looks only in the calling assembly and the core library, and returns
            // null when nothing matches.
            return Type.GetType(actionType.Namespace + "." + actionName + "Result");
        }

        /// <summary>
        /// Parse an action parameter 
        /// </summary>
        /// <param name="prop">The parameter to parse</param>
        /// <returns>Parsed information</returns>
        private ActionParameterDefinition ParseActionParameter(PropertyInfo prop)
        {
            ActionParameterDefinition arg = new ActionParameterDefinition();

            arg.Type = this.FormatTypeForJson(prop.PropertyType);
            arg.Name = prop.Name;

            var rng = prop.GetCustomAttribute<ActionDescriptionAttribute>();
            // Falls back to the property name when the attribute is absent.
            arg.Description = rng == null ? prop.Name : rng.Description;
            arg.Explanation = rng == null ? null : rng.Explanation;

            // Exact type comparison, so attributes derived from RequiredAttribute do not mark a
            // parameter as required.
            arg.Required = prop.GetCustomAttributes().Where(a => a.GetType() == typeof(RequiredAttribute)).Any();
            // Defaults are priority 99 and hidden; only ParameterPriorityAttribute changes them.
            arg.Priority = 99;
            arg.Visible = false;

            ActionPlaceHolderAttribute placeHolder = prop.GetCustomAttribute<ActionPlaceHolderAttribute>();
            if (placeHolder != null)
            {
                arg.PlaceHolder = placeHolder.Value;
            }

            ParameterPriorityAttribute parameterPriority = prop.GetCustomAttributes().FirstOrDefault(a => a.GetType() == typeof(ParameterPriorityAttribute)) as ParameterPriorityAttribute;
            if (parameterPriority != null)
            {
                arg.Priority = parameterPriority.Priority;
                arg.Visible = parameterPriority.Visible;
            }

                // Hints from all UIHintsAttribute instances are flattened into one list.
                arg.UIHints = prop.GetCustomAttributes<UIHintsAttribute>().SelectMany(a => a.Hints).ToList();

            var defaultParameterValue = prop.GetCustomAttribute<DefaultValueAttribute>();
            if (defaultParameterValue != null)
            {
                arg.DefaultValue = defaultParameterValue.Value;
            }

            var rangeAttribute = prop.GetCustomAttribute<RangeAttribute>();
            if (rangeAttribute is RangeAttribute) {
                // Convert.ToInt32 rounds fractional bounds to the nearest even integer, e.g. 2.5
                // becomes 2.
                arg.Min = Convert.ToInt32(rangeAttribute.Minimum);
                arg.Max = Convert.ToInt32(rangeAttribute.Maximum);
            }

            // Checked after RangeAttribute, so when both are present the string-length bounds
            // overwrite Min and Max.
            var stringLengthAttribute = prop.GetCustomAttribute<StringLengthAttribute>();
           if (stringLengthAttribute is StringLengthAttribute) {
                arg.Min = stringLengthAttribute.MinimumLength;
                arg.Max = stringLengthAttribute.MaximumLength;
            }

            return arg;
        }

        /// <summary>
        /// Search for all action-definitions in the current assembly
        /// </summary>
        /// <returns>List of actions</returns>
        private IEnumerable<Type> FindActionTypesInAssembly()
        {
            // ImplementedInterfaces includes interfaces inherited from base types; abstract types
            // and types marked with HiddenAttribute are excluded because they cannot or should not
            // appear in the editor.
            return (from type in typeof(IAction).Assembly.DefinedTypes
                    where type.ImplementedInterfaces.Contains(typeof(IAction)) && !type.GetCustomAttributes<HiddenAttribute>().Any() && !type.IsAbstract
                    select type).ToList();
        }

        /// <summary>
        /// Get Javascript-Type equivalent
        /// </summary>
        /// <param name="type">Current CSharp-Type</param>
        /// <returns>Corresponding Javascript-Type</returns>
        private string FormatTypeForJson(Type type)
        {
            // For generic types the first type argument decides the kind, e.g. int? and
            // PrimitiveActionVariable<int> are both checked as int.
            Type typeToCheck = (type.GenericTypeArguments.Length > 0) ? type.GenericTypeArguments[0] : type;
            // File attachments reach the editor as their Base64 string form, so they are typed as
            // strings.
            if (type == typeof(Linking.ActionVariables.FileAttachmentActionVariable))
            {
                return JSTYPE_STRING;
            }

            if (type == typeof(string)) return JSTYPE_STRING;

            //is something like PrimitiveActionVariable<>
            if (type.IsPrimitive || type.IsEnum || type == typeof(DateTime) || Nullable.GetUnderlyingType(type) != null || (type.IsGenericType && typeof(Linking.ActionVariables.PrimitiveActionVariable<>) == type.GetGenericTypeDefinition()) ) {
                // Reached for primitives, enums, DateTime, nullables and
                // PrimitiveActionVariable<T>. Primitive types absent from the lists below, such as
                // byte or char, fall through to "object".
                Type[] numberTypes = new Type[] {
                    typeof(Int16), typeof(Int32), typeof(Int64),
                    typeof(Int16?), typeof(Int32?), typeof(Int64?),
                    typeof(UInt16), typeof(UInt32), typeof(UInt64),
                    typeof(UInt16?), typeof(UInt32?), typeof(UInt64?),
                    typeof(Single), typeof(Double),
                    typeof(Single?), typeof(Double?)
                };
                Type[] booleanTypes = new Type[] {
                    typeof(Boolean), typeof(Boolean?), typeof(bool), typeof(bool?)
                };
                Type[] dateTypes = new Type[] {
                    typeof(DateTime), typeof(DateTime?)
                };

                if (numberTypes.Contains(typeToCheck))
                {
                    return JSTYPE_NUMBER;
                }
                if (booleanTypes.Contains(typeToCheck))
                {
                    return JSTYPE_BOOL;
                }
                if (dateTypes.Contains(typeToCheck))
                {
                    return JSTYPE_DATE;
                }
                // Enums are tested last, after the number, boolean and date lists have been
                // checked.
                if (typeToCheck.IsEnum)
                {
                    return string.Format(JSTYPE_ENUM, typeToCheck.ToString().Split('.').Last());
                }

                return JSTYPE_OBJECT;
            }

            // Non-generic action variables are matched by exact type.
            if (type == typeof(Linking.ActionVariables.StringActionVariable)) return JSTYPE_STRING;
            if (type == typeof(Linking.ActionVariables.DictionaryActionVariable)) return JSTYPE_OBJECT;

            //each collection action variable is basically an array
            if (type.IsGenericType && typeof(Linking.ActionVariables.CollectionActionVariable<>) == type.GetGenericTypeDefinition())
            {
                // Every CollectionActionVariable<T> maps to "array", whatever its element type.
                return JSTYPE_ARRAY;
            }

            // Any type not matched above, including other action variable classes, is reported as
            // "object".
            return JSTYPE_OBJECT;
        }
    }
}
