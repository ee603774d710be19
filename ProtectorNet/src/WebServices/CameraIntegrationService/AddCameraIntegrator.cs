/*
 * Defines the request body for creating a VMS camera integrator through a POST to
 * /api/CameraIntegrators. Data annotations on the properties carry the per-field rules and the
 * resource keys used for labels, placeholders and descriptions. Validate adds a cross-field check
 * that the annotations cannot express: Address must parse as an absolute URI. It returns its
 * errors as a list, which is empty when Address parses.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using ProtectorNet.Common.Data;
    using ProtectorNet.Db.Validators;
    using ProtectorNet.CameraIntegration;
    using ProtectorNet.Resources;
    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    [Route("/api/CameraIntegrators", "POST")]
    public class AddCameraIntegrator : IValidatableObject
    {
        /// <summary>
        /// Name must be 2 to 255 characters long, and MayNotContainValidator is given the listed
        /// characters. The Display name is a key looked up in ModelFieldDescriptions, not literal
        /// label text.
        /// </summary>
        [Required]
        [StringLength(255, MinimumLength = 2)]
        [MayNotContainValidator('?' , '#' , '$' , '%' , '^' , '&' , '*' , '@' , '!' , '<' , '>' , '+' , '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("CameraIntegrator_Name_Description")]
        [PlaceHolder("CameraIntegrator_Name_PlaceHolder")]
        [Display(Name = "CameraIntegrator_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public String Name { get; set; }

        /// <summary>
        /// Required cannot fail on an int because it only rejects null or empty values, so an
        /// omitted PartitionId binds as 0 and still passes.
        /// </summary>
        [Required]
        [Description("Associated Partition Id")]
        public int PartitionId { get; set; }

        /// <summary>
        /// EnumDataType rejects numbers that are not defined members of CameraIntegratorType, which
        /// a plain enum property would otherwise accept.
        /// </summary>
        [Required]
        [EnumDataType(typeof(CameraIntegratorType))]
        [Description("VMS integrator type")]
        public CameraIntegratorType IntegratorType { get; set; }

        [FieldDescription("CameraIntegrator_Address_Description")]
        [PlaceHolder("CameraIntegrator_Address_PlaceHolder")]
        [Display(Name = "CameraIntegrator_Address_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Required]
        [Description("IP or DNS name of the VMS system")]
        public String Address { get; set; }

        [FieldDescription("CameraIntegrator_AddressAdditional_Description")]
        [PlaceHolder("CameraIntegrator_AddressAdditional_PlaceHolder")]
        [Display(Name = "CameraIntegrator_AddressAdditional_Label", ResourceType = typeof(ModelFieldDescriptions))]        
        public String AddressAdditional { get; set; }

        [FieldDescription("CameraIntegrator_Username_Description")]
        [PlaceHolder("CameraIntegrator_Username_PlaceHolder")]
        [Display(Name = "CameraIntegrator_Username_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Required]
        [Description("Username to access VMS")]
        public String Username { get; set; }

        [FieldDescription("CameraIntegrator_Password_Description")]
        [PlaceHolder("CameraIntegrator_Password_PlaceHolder")]
        [Display(Name = "CameraIntegrator_Password_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Password for username to access VMS")]
        public String Password { get; set; }

        [Required]
        [FieldDescription("Site_TimeZone_Description")]
        [PlaceHolder("Site_TimeZone_PlaceHolder")]
        [Display(Name = "Site_TimeZone_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Timezone the VMS resides in")]
        public String TimeZone { get; set; }

        /// <summary>
        /// DefaultValue only describes a default and assigns nothing, so on a new instance this
        /// property, PlaybackSync and IntegratorFlags start at false, 0 and 0 until they are set.
        /// </summary>
        [Required]
        [DefaultValue(false)]
        public bool EnableGpuAcceleration { get; set; }

        [Required]
        [DefaultValue(10)]
        [FieldDescription("CameraIntegrator_PlaybackSync_Description")]
        [Display(Name = "CameraIntegrator_PlaybackSync_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public int PlaybackSync { get; set; }

        [Required]
        [DefaultValue(0)]
        public int IntegratorFlags { get; set; }

        public bool HTTPSProxy { get; set; }

        /// <summary>
        /// Passes only when Uri.TryCreate builds an absolute URI from Address. A null Address, or
        /// one without a scheme such as a bare host name, fails and yields one result tagged with
        /// the member name Address so the error attaches to that field.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            Uri hostUri = null;
            if (!Uri.TryCreate( this.Address, UriKind.Absolute, out hostUri) || null == hostUri)
            {
                validationResults.Add(new ValidationResult("Invalid Address Specified", new[] { "Address" }));
            }

            return validationResults;
        }
    }
}
