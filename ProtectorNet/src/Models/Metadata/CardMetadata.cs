/*
 * Sets display and length metadata for the Card entity's number, site code, PIN and PIN-only flag
 * through a MetadataType buddy class.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(CardMetadata))]
    public partial class Card
    {
    }

    public partial class CardMetadata
    {
        /// <summary>
        /// Rendered with the plain String template; StringLength(128) rejects longer values and
        /// lets null through.
        /// </summary>
        [Display(Name = "Card_CardNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Card_CardNumber_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string CardNumber { get; set; }
        [Display(Name = "Card_SiteCode_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Card_SiteCode_Description")]
        public int SiteCode { get; set; }
        /// <summary>
        /// PinNumber uses the plain text template rather than Password, so the PIN is shown as
        /// typed; its cap is 128 characters.
        /// </summary>
        [Display(Name = "Card_PinNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Card_PinNumber_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string PinNumber { get; set; }
        [Display(Name = "Card_PinOnly_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Card_PinOnly_Description")]
        public bool PinOnly { get; set; }
    }
}
