/*
 * Rejects a value whose text contains any character from a fixed set; the message names the member
 * and lists the characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.Db.Validators
{
    public class MayNotContainValidatorAttribute : ValidationAttribute
    {
        public char[] DisallowedCharacters { get; set; }

        public MayNotContainValidatorAttribute(params char[] disallowedCharacters)
        {
            DisallowedCharacters = disallowedCharacters;
            // {0} is filled with the member name and {1} with the disallowed characters, joined by
            // ", ".
            ErrorMessage = "{0} must not contain any of the Characters {1}";
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(ErrorMessage, name, string.Join(", ", DisallowedCharacters));
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null value passes, which leaves checking for a missing value to Required.
            if (value == null)
            {
                //default the not null validator
                return ValidationResult.Success;
            }
            // A non-string value is checked through its ToString text.
            var data = value.ToString();
            foreach (var disallowedCharacter in DisallowedCharacters)
            {
                // Stops at the first disallowed character found and reports the error against the
                // member being validated.
                if (data.Contains(disallowedCharacter))
                {
                    return new ValidationResult(FormatErrorMessage(validationContext.MemberName),
                        new[] {validationContext.MemberName});
                }
            }
            return ValidationResult.Success;
        }
    }
}
