// Stands in for DataAnnotationsExtensions' DigitsAttribute (library not served).
using System;
using System.ComponentModel.DataAnnotations;

namespace DataAnnotationsExtensions
{
	/// <summary>
	/// Valid when the value is empty or made only of the digits 0-9.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public class DigitsAttribute : ValidationAttribute
	{
		public DigitsAttribute()
			: base("The field {0} should contain only digits.")
		{
		}

		public override bool IsValid(object value)
		{
			if (value == null) {
				return true;
			}

			var text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

			foreach (var c in text) {
				if (c < '0' || c > '9') {
					return false;
				}
			}

			return true;
		}
	}
}
