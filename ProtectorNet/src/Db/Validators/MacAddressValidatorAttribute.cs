/*
 * Checks that a value's text is a MAC address written as exactly 12 hexadecimal digits.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ProtectorNet.Resources;

namespace ProtectorNet.Db.Validators
{
    public class MacAddressValidatorAttribute : ValidationAttribute
    {
        public MacAddressValidatorAttribute()
            : base(WardenResource.ValidationErrorInvalidMacAddress)
        { }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null value always fails; this check has no optional mode.
            if (value == null)
            {
                return new ValidationResult(ErrorMessage);
            }
            // Separators are not accepted, so "001A2B3C4D5E" passes while "00:1A:2B:3C:4D:5E"
            // fails.
            Regex regexMacCheck = new Regex(@"^[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}[0-9abcdefABCDEF]{2}$");
            if (regexMacCheck.Match(value.ToString()).Success)
                return ValidationResult.Success;

            return new ValidationResult(ErrorMessage);
        }
    }
}
