/*
 * Request body for configuring how LDAP user fields map to credentials. Validate adds cross-field
 * checks that the data annotations cannot express: which field names are required depends on the
 * credential type and, for cards, on the site code method.
 */
using ProtectorNet.AD;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.WebServices.LDAPService;
using ProtectorNet.WebServices;


#region LDAP Service Messages

namespace ProtectorNet.WebServices.LDAPService
{
    #region Replace LDAP user credential field base declaration
    /// <summary>
    /// The three field-name strings are limited to 255 characters. FixedSiteCode, when given, is
    /// limited to 1 through 65535.
    /// </summary>
    [Route("/api/LDAP/UserCredentials", "POST")]
    public class AddLDAPUserCredentialFieldRequest : IValidatableObject
    {
        /// <summary>
        /// CredentialMethod
        /// </summary>
        [Required]
        public LDAPCredentialMethod CredentialMethod { get; set; }

        /// <summary>
        /// CredentialType
        /// </summary>  
        [Required]
        public LDAPCredentialType CredentialType { get; set; }

        /// <summary>
        /// FixedSiteCode
        /// </summary>  
        [Range(1, 65535)]
        public int? FixedSiteCode { get; set; }

        /// <summary>
        /// SiteCodeField
        /// </summary>
        [StringLength(255)]
        public string SiteCodeField { get; set; }
        
        /// <summary>
        /// CardField
        /// </summary>
        [StringLength(255)]
        public string CardField { get; set; }

        /// <summary>
        /// PinField
        /// </summary>
        [StringLength(255)]
        public string PinField { get; set; }

        /// <summary>
        /// ValidationImplementation
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Errors are collected here; an empty list means the request is valid.
            var validationErrors = new List<ValidationResult>();

            switch (this.CredentialType)
            {
                // A pin credential needs only PinField; the card and site code properties are
                // ignored.
                case LDAPCredentialType.Pin:
                    if (String.IsNullOrEmpty(this.PinField))
                    {
                        validationErrors.Add(new ValidationResult("PinField is requried", new[] { "PinField" }));
                    }
                    break;
                // For cards, a missing CardField returns at once, so site code errors are not
                // reported in the same response.
                case LDAPCredentialType.Card:
                    if (String.IsNullOrEmpty(this.CardField))
                    {
                        validationErrors.Add(new ValidationResult("CardField is requried", new[] { "CardField" }));
                        return validationErrors;
                    }
                                
                    // Example: Card with CardField set, method FixedSiteCode and FixedSiteCode
                    // null gives one error on FixedSiteCode. With ImportMultipleField,
                    // SiteCodeField must be non-empty instead. Other methods add no error.
                    switch (this.CredentialMethod)
                    {
                        case LDAPCredentialMethod.FixedSiteCode:
                            // Null and zero get different messages; zero is checked here in
                            // addition to the Range attribute.
                            if (!this.FixedSiteCode.HasValue)
                            {
                                validationErrors.Add(new ValidationResult("Site Code is requried", new[] { "FixedSiteCode" }));
                            }
                            else if (this.FixedSiteCode == 0)
                            {
                                validationErrors.Add(new ValidationResult("Site Code is Invalid", new[] { "FixedSiteCode" }));
                            }
                            break;

                        case LDAPCredentialMethod.ImportMultipleField:
                            // IsNullOrEmpty lets a whitespace-only SiteCodeField through.
                            if ( String.IsNullOrEmpty(this.SiteCodeField))
                            {
                                validationErrors.Add(new ValidationResult("Site Code is requried", new[] { "SiteCodeField" }));
                            }
                            break;
                    }

                    break;
            }
          

            // Credential types other than Pin and Card reach here with no errors.
            return validationErrors;
        }
    }
    #endregion
}

#endregion
