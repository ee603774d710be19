using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Carries validation failures out of a helper to the service, which writes them with
    /// ReturnValidationError.
    /// </summary>
    public class ValidationErrorException : Exception
    {
        public ValidationResult[] ValidationResults { get; private set; }

        public ValidationErrorException(params ValidationResult[] validationResults)
            : base(string.Join(", ", validationResults.Select(a => a.ErrorMessage)))
        {
            ValidationResults = validationResults;
        }
    }
}
