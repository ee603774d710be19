// Stands in for DataAnnotationsExtensions' EqualToAttribute (library not served).
using System;
using System.ComponentModel.DataAnnotations;

namespace DataAnnotationsExtensions
{
	/// <summary>
	/// Valid when the value equals the value of another property of the same object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class EqualToAttribute : ValidationAttribute
	{
		public EqualToAttribute(string otherProperty)
			: base("'{0}' and '{1}' do not match.")
		{
			if (otherProperty == null) {
				throw new ArgumentNullException("otherProperty");
			}

			OtherProperty = otherProperty;
		}

		public string OtherProperty { get; private set; }

		public string OtherPropertyDisplayName { get; set; }

		public override bool RequiresValidationContext
		{
			get { return true; }
		}

		public override string FormatErrorMessage(string name)
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, ErrorMessageString, name, OtherPropertyDisplayName ?? OtherProperty);
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			var other = validationContext.ObjectType.GetProperty(OtherProperty);

			if (other == null) {
				return new ValidationResult(string.Format("Could not find a property named {0}.", OtherProperty));
			}

			var otherValue = other.GetValue(validationContext.ObjectInstance, null);

			if (Equals(value, otherValue)) {
				return ValidationResult.Success;
			}

			var members = validationContext.MemberName == null ? null : new[] { validationContext.MemberName };

			return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), members);
		}
	}
}
