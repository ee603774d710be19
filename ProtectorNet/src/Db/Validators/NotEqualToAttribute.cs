/*
 * Property validation attribute that fails when the property's value equals the value of another
 * named property on the same object, which it reads by reflection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Resources;

namespace ProtectorNet.Db.Validators
{
    /// <summary>
    /// A custom validation attribute to compare the value to another property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class NotEqualToAttribute : ValidationAttribute
    {
        public string OtherProperty { get; private set; }

        /// <summary>
        /// A null or empty property name throws ArgumentNullException when the attribute is
        /// constructed.
        /// </summary>
        public NotEqualToAttribute(string otherProperty) : base(WardenResource.ValidationErrorCannotBeTheSameAs)
        {
            if (string.IsNullOrEmpty(otherProperty)) 
            {
                throw new ArgumentNullException("otherProperty");
            }
            OtherProperty = otherProperty;
        }

        /// <summary>
        /// The message resource receives the display name as {0} and the other property's name as
        /// {1}.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            return string.Format(ErrorMessageString, name, OtherProperty);
        }

        /// <summary>
        /// A null value always passes. The comparison uses the boxed value's Equals, so the types
        /// must match: an int 5 and a long 5 count as different, while two equal strings fail
        /// validation.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null) 
            {
                object otherValue =
                    validationContext
                    .ObjectInstance
                    .GetType()
                    .GetProperty(OtherProperty)
                    .GetValue(validationContext.ObjectInstance, null);

                if (value.Equals(otherValue)) 
                {
                    return new ValidationResult(
                        FormatErrorMessage(validationContext.DisplayName));
                }
            }

            return ValidationResult.Success;
        }
    }
}
