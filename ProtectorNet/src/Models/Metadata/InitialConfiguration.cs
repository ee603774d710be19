/*
 * Declares the InitialConfiguration form model directly, with its own attributes. They cover a
 * first and last name, a username and password pair, a name and description, a time zone and a
 * network type.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    /// <summary>
    /// Unlike the entity classes in the other files, this class is not partial, so nothing else can
    /// add members to it.
    /// </summary>
    [MetadataType(typeof(InitialConfigurationMetadata))]
    public class InitialConfiguration
    {
        [Display(Name = "InitialConfiguration_FirstName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_FirstName_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string FirstName { get; set; }
        [Display(Name = "InitialConfiguration_LastName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_LastName_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string LastName { get; set; }
        /// <summary>
        /// Username is rendered with the plain String template and capped at 128 characters; no
        /// Required attribute is applied.
        /// </summary>
        [Display(Name = "InitialConfiguration_Username_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_Username_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Username { get; set; }
        /// <summary>
        /// Both password fields use the Password template, so the typed value is masked; no Compare
        /// attribute links PasswordConfirmation to Password.
        /// </summary>
        [Display(Name = "InitialConfiguration_Password_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_Password_Description")]
        [StringLength(128)]
        [DataType(DataType.Password)]
        [UIHint("Password")]
        public string Password { get; set; }
        [Display(Name = "InitialConfiguration_PasswordConfirmation_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_PasswordConfirmation_Description")]
        [StringLength(128)]
        [DataType(DataType.Password)]
        [UIHint("Password")]
        public string PasswordConfirmation { get; set; }
        /// <summary>
        /// Name and Description use the same limits as the entity files: 128 and 1024 characters.
        /// </summary>
        [Display(Name = "InitialConfiguration_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_Name_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
        [Display(Name = "InitialConfiguration_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("InitialConfiguration_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
		
        /// <summary>
        /// TimeZone and NetworkType are ints with no attributes, so they have no label key and any
        /// integer passes.
        /// </summary>
        public int TimeZone { get; set; }

        public int NetworkType { get; set; }
    }
}

namespace ProtectorNet.Models.Metadata
{
    /// <summary>
    /// InitialConfiguration carries its attributes itself, so its metadata class adds none.
    /// </summary>
    public class InitialConfigurationMetadata
    {
    }
}
