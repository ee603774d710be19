/*
 * Attaches labels, length limits and editor choices to the CommunicationServer entity through a
 * separate metadata class, which MetadataType pairs with the entity by property name. MVC reads
 * these attributes when it renders and validates a form. Display keys look up label text in
 * ModelFieldDescriptions, StringLength checks the posted text, and UIHint chooses the editor
 * template. The Description attributes hold the raw key strings, not resolved text.
 */
using ProtectorNet.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace ProtectorNet.Models.Metadata
{
    [MetadataType(typeof(CommunicationServerMetadata))]
    public partial class CommunicationServer
    {
    }

    public partial class CommunicationServerMetadata
    {
        /// <summary>
        /// Null passes StringLength, so these attributes do not require a name. Only text longer
        /// than 128 characters fails.
        /// </summary>
        [Display(Name = "CommunicationServer_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_Name_Description")]
        [StringLength(128)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string Name { get; set; }
        /// <summary>
        /// The MultilineText template renders this as a textarea, and it fails validation only past
        /// 1024 characters.
        /// </summary>
        [Display(Name = "CommunicationServer_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_Description_Description")]
        [StringLength(1024)]
        [DataType(DataType.MultilineText)]
        [UIHint("MultilineText")]
        public string Description { get; set; }
        /// <summary>
        /// The limit counts .NET characters. A value of 16 characters passes, while one of 17 fails
        /// and puts a model-state error on this field. The String template renders a single-line
        /// box.
        /// </summary>
        [Display(Name = "CommunicationServer_ServerAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_ServerAddress_Description")]
        [StringLength(16)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        public string ServerAddress { get; set; }
        /// <summary>
        /// Non-nullable and without a Range, so any int binds, including values outside 0–65535.
        /// </summary>
        [Display(Name = "CommunicationServer_ServerPort_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_ServerPort_Description")]
        public int ServerPort { get; set; }
        /// <summary>
        /// The announcer and TCP settings are nullable, so the form may leave them empty and they
        /// bind as null instead of 0.
        /// </summary>
        [Display(Name = "CommunicationServer_AnnouncerConfig_MinimumTransmitFrequency_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_AnnouncerConfig_MinimumTransmitFrequency_Description")]
        public Nullable<int> MinimumTransmitFrequency { get; set; }
        /// <summary>
        /// Same 16-character limit as ServerAddress.
        /// </summary>
        [StringLength(16)]
        [DataType(DataType.Text)]
        [UIHint("String")]
        [Display(Name = "CommunicationServer_AnnouncerAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_AnnouncerAddress_Description")]
        public string AnnouncerAddress { get; set; }
        /// <summary>
        /// Unlike ServerPort, the sending port may be left empty. No Range is declared, so any int
        /// that binds is accepted.
        /// </summary>
        [Display(Name = "CommunicationServer_AnnouncerConfig_SendingPort_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_AnnouncerConfig_SendingPort_Description")]
        public Nullable<int> SendingPort { get; set; }
        /// <summary>
        /// Nullable bool: the default MVC Boolean editor shows a three-way list (not set, true,
        /// false) instead of a checkbox.
        /// </summary>
        [Display(Name = "CommunicationServer_AnnouncerConfig_Enabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_AnnouncerConfig_Enabled_Description")]
        public Nullable<bool> Enabled { get; set; }
        
        /// <summary>
        /// These four use the _LabelShort keys. The longer _Label entries also exist in the
        /// resource table.
        /// </summary>
        [Display(Name = "CommunicationServer_TCPConfig_MaxTCPClients_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_TCPConfig_MaxTCPClients_Description")]
        public Nullable<int> MaxClients { get; set; }
        /// <summary>
        /// This value is validated on its own. These attributes do not compare it with MaxClients
        /// or with any other field.
        /// </summary>
        [Display(Name = "CommunicationServer_TCPConfig_MaxWaitingTCPClients_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_TCPConfig_MaxWaitingTCPClients_Description")]
        public Nullable<int> MaxWaitingClients { get; set; }
        /// <summary>
        /// These attributes fix no unit for the interval. A posted 0 binds as 0, while an empty
        /// field binds as null, so reading code sees two different states.
        /// </summary>
        [Display(Name = "CommunicationServer_TCPConfig_TimeToLiveInterval_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_TCPConfig_TimeToLiveInterval_Description")]
        public Nullable<int> TimeToLiveInterval { get; set; }
        /// <summary>
        /// The Display key must name an existing static property of ModelFieldDescriptions.
        /// Renaming either one alone makes the label lookup throw when the form is rendered.
        /// </summary>
        [Display(Name = "CommunicationServer_TCPConfig_TimeBeforeAutoDisconnect_LabelShort", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("CommunicationServer_TCPConfig_TimeBeforeAutoDisconnect_Description")]
        public Nullable<int> TimeBeforeAutoDisconnect { get; set; }
    }
}
