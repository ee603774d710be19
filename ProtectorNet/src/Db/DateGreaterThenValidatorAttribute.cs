/*
 * Validates that a DateTime property is strictly later than another property of the same object,
 * whose name is held in OtherProperty. IsValid finds that property by reflection and takes its
 * Display name for messages. It returns a plain error when the property is missing, when either
 * value is null, or when either value is not a DateTime. Only a failed comparison goes through
 * FormatErrorMessage.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace ProtectorNet.Db
{
	public class DateGreaterThenValidatorAttribute : ValidationAttribute
	{
		public string OtherProperty { get; private set; }
		public string OtherPropertyDisplayName { get; set; }

		public DateGreaterThenValidatorAttribute(string otherProperty)
		{
			OtherProperty = otherProperty;
		}

		public override string FormatErrorMessage(string name)
		{
			// With no message and no resource name given, a default template is set, where {0} is
			// the validated member's display name and {1} is the other property's name.
			if (ErrorMessage == null && ErrorMessageResourceName == null)
				ErrorMessage = "{0} must be greater then {1}";

			var displayName = OtherPropertyDisplayName ?? OtherProperty;
			// The resource text is read only when a resource name is set; ErrorMessageString throws
			// for a resource type given without a name, as the one-time-run zones give it.
			return string.Format(CultureInfo.CurrentCulture, ErrorMessageResourceName == null ? ErrorMessage : ErrorMessageString, name, displayName);
		}

		protected override ValidationResult IsValid(object valueRaw, ValidationContext validationContext)
		{
			string[] memberNames = new string[] {validationContext.MemberName};

			var otherPropertyInfo = validationContext.ObjectType.GetProperty(OtherProperty);

			if (otherPropertyInfo == null)
			{
				return new ValidationResult(string.Format(CultureInfo.CurrentCulture, "{0} does not exist", OtherProperty), memberNames);
			}

			// The Display name found here is stored on the attribute instance itself, so
			// FormatErrorMessage can read it later. When no Display name is found, whatever value
			// is already held stays, and a null value falls back to OtherProperty.
			var displayName = otherPropertyInfo.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault() as DisplayAttribute;
			if (displayName != null && !string.IsNullOrWhiteSpace(displayName.Name))
			{
				OtherPropertyDisplayName = displayName.GetName();
			}

			var otherValue = otherPropertyInfo.GetValue(validationContext.ObjectInstance, null);

			if (otherValue == null)
				return new ValidationResult(string.Format(CultureInfo.CurrentCulture, "{0} is null", OtherProperty), memberNames);

			if (valueRaw == null)
				return new ValidationResult(string.Format(CultureInfo.CurrentCulture, "{0} is null", validationContext.MemberName), memberNames);

			// Return error if either is not a DateTime object
			if (!(otherValue is DateTime))
				return new ValidationResult(string.Format(CultureInfo.CurrentCulture, "{0} is not a DateTime", OtherProperty), memberNames);

			if (!(valueRaw is DateTime))
				return new ValidationResult(string.Format(CultureInfo.CurrentCulture, "{0} is not a DateTime", validationContext.MemberName), memberNames);

			// Return result of validation
			if (((DateTime)valueRaw) > ((DateTime)otherValue))
				return ValidationResult.Success;

			// Reached for equal or earlier values, since the comparison above is strict; two equal
			// DateTime values therefore fail.
			return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), memberNames);
		}
	}
}
