/*
 * Carries the failed validation results of an action. The message joins their error messages with
 * commas, so two results give "Name is required,Url is invalid".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.Linking
{
	public class ActionValidationException : Exception
	{
		public IEnumerable<ValidationResult> ValidationErrors { get; set; }

		public ActionValidationException()
		{
			// The parameterless form starts with an empty error list instead of null.
			ValidationErrors = new List<ValidationResult>();
		}
		
		public ActionValidationException(params ValidationResult[] validationMessages) : base(string.Join(",", validationMessages.Select(a => a.ErrorMessage)))
		{
			ValidationErrors = validationMessages;
		}

		public ActionValidationException(List<ValidationResult> validationMessages) : base(string.Join(",", validationMessages.Select(a => a.ErrorMessage)))
		{
			ValidationErrors = validationMessages;
		}
	}
}
