/*
 * Validation attribute that accepts only a DateTime later than the current UTC time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Resources;

namespace ProtectorNet.Db.Validators
{
    public class MustBeFutureDateValidatorAttribute : ValidationAttribute
    {
        public MustBeFutureDateValidatorAttribute()
            : base(WardenResource.ValidationErrorInvalidDate)
        {

        }

        /// <summary>
        /// A null value, or any value that is not a DateTime, fails with the resource error message
        /// rather than passing. The comparison ignores DateTimeKind, so a local time is compared as
        /// if it were UTC, and a value equal to UtcNow fails because the test is strictly greater.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value is DateTime? && ((DateTime?)value).HasValue)
            {
                if (((DateTime?)value).Value > DateTime.UtcNow)
                {
                    return ValidationResult.Success;
                }
                else
                {
                    return new ValidationResult(this.ErrorMessage);
                }
            }
            else
            {
                return new ValidationResult(this.ErrorMessage);
            }
        }
    }    
}
