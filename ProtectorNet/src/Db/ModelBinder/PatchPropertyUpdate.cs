using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db.ModelBinder
{
    /// <summary>
    /// One property of a PATCH request: its name and the new value (null clears it).
    /// </summary>
    public class PatchPropertyUpdate
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// The property does not exist or may not be set through ModelBinder.Bind.
    /// </summary>
    public class InvalidPropertySpecifiedException : Exception
    {
        public InvalidPropertySpecifiedException(string propertyName)
            : base(string.Format("Property {0} does not exist or cannot be updated", propertyName))
        {
        }
    }

    /// <summary>
    /// The property's type is one ModelBinder.Bind cannot convert a value to.
    /// </summary>
    public class InvalidPropertyTypeSpecifiedException : Exception
    {
        public InvalidPropertyTypeSpecifiedException(string propertyName, Type type)
            : base(string.Format("Property {0} is of type {1}, which cannot be updated", propertyName, type))
        {
        }
    }

    /// <summary>
    /// A custom check refused the value; ValidationResult says why.
    /// </summary>
    public class InvalidPropertyValidationException : Exception
    {
        public ValidationResult ValidationResult { get; private set; }

        public InvalidPropertyValidationException(ValidationResult validationResult)
            : base(validationResult.ErrorMessage)
        {
            ValidationResult = validationResult;
        }
    }
}
