// Stands in for DataAnnotationsExtensions' EmailAttribute (library not served).
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace DataAnnotationsExtensions
{
	/// <summary>
	/// Valid when the value is empty or one e-mail address: a local part, '@', and a domain with a dot.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public class EmailAttribute : ValidationAttribute
	{
		static readonly Regex Pattern = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");

		public EmailAttribute()
			: base("The {0} field is not a valid e-mail address.")
		{
		}

		public override bool IsValid(object value)
		{
			var text = value as string;

			if (string.IsNullOrEmpty(text)) {
				return true;
			}

			return Pattern.IsMatch(text);
		}
	}
}
