/*
 * Annotates the Reader entity: name and description, panel position and parent, a bit-field
 * setting, keypad and back-to-back filter options, triple-swipe, a set of special action codes,
 * and the id. Attributes are merged through MetadataType onto entity properties of the same name.
 * Apart from the two strings, nothing here is bounded or validated.
 */
using ProtectorNet.Resources;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(ReaderMetadata))]
    public partial class Reader
    {
    }

    public partial class ReaderMetadata
    {
        /// <summary>
        /// Name is capped at 128 characters; null passes.
        /// </summary>
        [Display(Name = "Reader_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_Name_Description")]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// Description allows up to 1024 characters in a text area.
        /// </summary>
        [Display(Name = "Reader_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// IndexOnPanel and ParentPanelId place the reader on its panel, as the door's fields of
        /// the same names do; neither is range-checked.
        /// </summary>
        [Display(Name = "Reader_IndexOnPanel_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_IndexOnPanel_Description")]
        public int IndexOnPanel { get; set; }
        [Display(Name = "Reader_ParentPanelId_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_ParentPanelId_Description")]
        public int ParentPanelId { get; set; }
        /// <summary>
        /// BitField is a single int with a label and a description; these attributes do not
        /// describe its bits.
        /// </summary>
        [Display(Name = "Reader_BitField_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_BitField_Description")]
        public int BitField { get; set; }
        /// <summary>
        /// KeypadEnabled and KeyPadInterval are annotated separately, so no attribute disables the
        /// interval when the keypad is off.
        /// </summary>
        [Display(Name = "Reader_KeypadEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_KeypadEnabled_Description")]
        public bool KeypadEnabled { get; set; }
        [Display(Name = "Reader_KeyPadInterval_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_KeyPadInterval_Description")]
        public int KeyPadInterval { get; set; }
        /// <summary>
        /// The back-to-back filter flag and the two interval values below are independent, and no
        /// attribute relates them.
        /// </summary>
        [Display(Name = "Reader_BackToBackFilterEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_BackToBackFilterEnabled_Description")]
        public bool BackToBackFilterEnabled { get; set; }
        [Display(Name = "Reader_BackToBackInterferenceInterval_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_BackToBackInterferenceInterval_Description")]
        public int BackToBackInterferenceInterval { get; set; }
        [Display(Name = "Reader_BackToBackInterferenceInter_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_BackToBackInterferenceInter_Description")]
        public int BackToBackInterferenceInter { get; set; }
        [Display(Name = "Reader_TripleSwipeEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_TripleSwipeEnabled_Description")]
        public bool TripleSwipeEnabled { get; set; }
        /// <summary>
        /// The special action codes are numbered 0 to 4 and then 7 to 9. Codes 5 and 6 have no
        /// entry in this class, so any such entity properties get no label key from it.
        /// </summary>
        [Display(Name = "Reader_SpecialActionCode0_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode0_Description")]
        public int SpecialActionCode0 { get; set; }
        /// <summary>
        /// Every special action code is a plain int with no Range attribute, so any integer passes
        /// these annotations.
        /// </summary>
        [Display(Name = "Reader_SpecialActionCode1_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode1_Description")]
        public int SpecialActionCode1 { get; set; }
        [Display(Name = "Reader_SpecialActionCode2_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode2_Description")]
        public int SpecialActionCode2 { get; set; }
        [Display(Name = "Reader_SpecialActionCode3_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode3_Description")]
        public int SpecialActionCode3 { get; set; }
        [Display(Name = "Reader_SpecialActionCode4_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode4_Description")]
        public int SpecialActionCode4 { get; set; }
        [Display(Name = "Reader_SpecialActionCode7_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode7_Description")]
        public int SpecialActionCode7 { get; set; }
        [Display(Name = "Reader_SpecialActionCode8_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode8_Description")]
        public int SpecialActionCode8 { get; set; }
        [Display(Name = "Reader_SpecialActionCode9_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_SpecialActionCode9_Description")]
        public int SpecialActionCode9 { get; set; }
        /// <summary>
        /// Unlike the other entity files, this one annotates the id too, with its own label key, so
        /// the id has a display name wherever it is rendered.
        /// </summary>
        [Display(Name = "Reader_Id_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Reader_Id_Description")]
        public int Id { get; set; }

    }
}
