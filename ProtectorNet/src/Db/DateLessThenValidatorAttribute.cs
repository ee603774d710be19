/*
 * Checks that a DateTime property comes strictly before another DateTime property on the same
 * object, named when the attribute is built. IsValid finds the other property by reflection and
 * reads its value from the instance being validated. It then checks both values for null and for
 * type, and compares them. On failure it builds the message with FormatErrorMessage, which uses
 * the other property's Display name once IsValid has found one and stored it on the attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Db
{
    public class DateLessThenValidatorAttribute : ValidationAttribute
    {
        /// <summary>
        /// Name of the sibling property looked up on the validated object's type; only the
        /// constructor sets it.
        /// </summary>
        public string OtherProperty { get; private set; }

        public string OtherPropertyDisplayName { get; set; }

        public DateLessThenValidatorAttribute(string otherProperty)
        {
            OtherProperty = otherProperty;            
        }

        public override string FormatErrorMessage(string name)
        {
            // Supplies the default template only when no message or resource was configured; {0}
            // becomes the validated member's display name and {1} the other property's name.
            if (ErrorMessage == null && ErrorMessageResourceName == null)
            {
                ErrorMessage = "{0} must be Less then {1}";
            }

            // Prefers the display name that IsValid copies from the other property's
            // DisplayAttribute, otherwise the raw property name.
            string otherName = OtherPropertyDisplayName ?? OtherProperty;

            return string.Format(
                CultureInfo.CurrentCulture,
                ErrorMessageString,
                name,
                otherName);
        }

        protected override ValidationResult IsValid(object valueRaw, ValidationContext validationContext)
        {
            // Every failure result is attached to the member being validated, never to the other
            // property.
            var propOtherName = new[] { validationContext.MemberName };
            // GetProperty matches public properties by exact name, so a wrong name returns the
            // "does not exist" result instead of throwing.
            PropertyInfo otherProperty = validationContext.ObjectType.GetProperty(OtherProperty);
            if (otherProperty == null)
            {                
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, "{0} does not exist", OtherProperty),
                    propOtherName);
            }

            var otherPropertyDisplay= otherProperty.GetCustomAttributes(typeof(DisplayAttribute), false)
                .FirstOrDefault() as DisplayAttribute;
            if (otherPropertyDisplay != null && !string.IsNullOrWhiteSpace(otherPropertyDisplay.Name))
            {
                // Stored on the attribute instance, so it stays set for later FormatErrorMessage
                // calls on that same instance.
                OtherPropertyDisplayName = otherPropertyDisplay.GetName();
            }

            var otherValue = otherProperty.GetValue(validationContext.ObjectInstance, null);
            // Null checks run before the type checks, so a null value reports "is null" rather
            // than "is not a DateTime".
            if (otherValue == null)
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, "{0} is null", OtherProperty),
                    propOtherName);
            }

            if (valueRaw == null)
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, "{0} is null", validationContext.MemberName),
                    propOtherName);
            }
            
            // A DateTime? that has a value boxes to a plain DateTime, so nullable date properties
            // pass this test.
            if (!(otherValue is DateTime))
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, "{0} is not a DateTime", OtherProperty),
                    propOtherName);
            }            

            if (!(valueRaw is DateTime))
            {
                return new ValidationResult(
                    string.Format(CultureInfo.CurrentCulture, "{0} is not a DateTime", validationContext.MemberName),
                    propOtherName);
            }

            var valueVal = (DateTime)valueRaw;
            var otherVal = (DateTime)otherValue;
            // Strictly less, comparing ticks only and ignoring Kind; equal values fail and produce
            // the formatted error.
            if (valueVal < otherVal)
            {
                return ValidationResult.Success;
            }

            string error = FormatErrorMessage(validationContext.DisplayName);
            return new ValidationResult(error, propOtherName);
        }
    }
}
