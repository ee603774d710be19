/*
 * Checks that a value's text is a dotted IPv4 address with four decimal parts from 0 to 255, and
 * fails with a resource message otherwise.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ProtectorNet.Resources;

namespace ProtectorNet.Db.Validators
{
    public class IPAddressAttribute : ValidationAttribute
    {
        bool required;
        /// <summary>
        /// When false, a null value passes; when true, a null value fails. Empty text is not null
        /// and always fails the pattern.
        /// </summary>
        public bool Required
        {
            get { return required; }
            set { required = value; }
        }
        public IPAddressAttribute()
            : base(WardenResource.ValidationErrorInvalidIPAddress)
        { }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            //first test for matching IP
            Regex regexIPCheck = new Regex(@"\A(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\z");

            if (value == null && !Required)
            {
                return ValidationResult.Success;
            }
            if (value == null && Required)
            {
                return new ValidationResult(ErrorMessage);
            }

            //if the ip matches the pattern then return validation success
            if (regexIPCheck.Match(value.ToString()).Success)
                return ValidationResult.Success;

            return new ValidationResult(ErrorMessage);
        }
    }
}
