/*
 * Gives the Customer entity label keys and descriptions for its dealer contact fields and LDAP
 * settings through a MetadataType buddy class. It sets no length limits and no editor hints.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(CustomerMetadata))]
    public partial class Customer
    {
    }

    public partial class CustomerMetadata
    {
        [Display(Name = "Customer_DealerName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Customer_DealerName_Description")]
        public string DealerName { get; set; }
        /// <summary>
        /// With no DataType or UIHint, the email, website and phone fields are edited with
        /// templates chosen from the entity's own property types.
        /// </summary>
        [Display(Name = "Customer_DealerEmail_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Customer_DealerEmail_Description")]
        public string DealerEmail { get; set; }
        [Display(Name = "Customer_DealerWebsite_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Customer_DealerWebsite_Description")]
        public string DealerWebsite { get; set; }
        [Display(Name = "Customer_DealerPhoneNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Customer_DealerPhoneNumber_Description")]
        public string DealerPhoneNumber { get; set; }
        [Display(Name = "Customer_EnableLDAP_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Customer_EnableLDAP_Description")]
        public bool EnableLDAP { get; set; }
        /// <summary>
        /// LDAPAddress gets only a label and a description; no attribute here carries a cross-field
        /// rule, so nothing requires it when EnableLDAP is true.
        /// </summary>
        [Display(Name = "Customer_LDAPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Customer_LDAPAddress_Description")]
        public string LDAPAddress { get; set; }
    }
}
