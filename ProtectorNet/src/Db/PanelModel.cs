/*
 * Describes a hardware panel model: its name, classification, firmware device type, built-in
 * motion and wifi, and how many doors, elevators, readers, inputs, relays and expanders it
 * supports. One byte field backs both the stored PanelTypeVal column and the unmapped PanelType
 * enum view, so a write through either one is seen by the other. Range, StringLength and Required
 * describe limits for validators and the schema, but neither constructor checks them. DefaultValue
 * attributes assign nothing.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ServiceStack.ServiceInterface.ServiceModel;
using System.ComponentModel.DataAnnotations.Schema;

using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db {
    [Serializable]
    [DataContract]
    [Alias("PanelModels")]
    public class PanelModel {
        /// <summary>
        /// Single store for the panel type. It starts at 0 under the parameterless constructor,
        /// whatever the DefaultValue on PanelType says.
        /// </summary>
        private byte panelType;

        ///<summary>
        /// Unique identifier for a Panel
        ///</summary>
        [Key]
        [DataMember]
        [Bindable(false)]
        public int Id { get; set; }

        /// <summary>
        ///   Panel Name
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(60, MinimumLength = 2)]
        public string Name { get; set; }

        /// <summary>
        ///   Panel Description
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        [StringLength(255)]
        public string Description { get; set; }

        /// <summary>
        ///   Has integrated motion hardware
        /// </summary>
        [DefaultValue(false)]
        [Required]
        [DataMember]
        public bool HasIntegratedMotion { get; set; }

        /// <summary>
        ///   Has integrated wifi hardware
        /// </summary>
        [DefaultValue(false)]
        [Required]
        [DataMember]
        public bool HasIntegratedWifi { get; set; }

        /// <summary>
        ///   Stored value of the panel type
        /// </summary>
        [Required]
        [DataMember]
        [Column("PanelType")]
        [DisplayName("PanelType")]
        [Alias("PanelType")]
        public byte PanelTypeVal
        {
            get { return panelType; }
            set { panelType = value; }
        }

        /// <summary>
        /// Typed view of panelType for code and has no column of its own. It and PanelTypeVal are
        /// both data members, so a serialized panel carries the type twice.
        /// </summary>
        [NotMapped]
        [Required]
        [DataMember]
        [DefaultValue(PanelClassification.Door)]
        public PanelClassification PanelType
        {
            get { return (PanelClassification) panelType; }
            // Narrowing to byte keeps only the low 8 bits, so classification values above 255
            // would not round-trip through the column.
            set { panelType = (byte) value; }
        }

        /// <summary>
        ///   Number of Doors Supported
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(1)]
        [Range(0, 8)]
        public int NumOfDoorsSupported { get; set; }

        /// <summary>
        ///   Number of Elevators Supported
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(1)]
        [Range(0, 4)]
        public int NumOfElevatorsSupported { get; set; }

        /// <summary>
        ///   Number of ReadersSupported
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(2)]
        [Range(0, 16)]
        public int NumOfReadersSupported { get; set; }

        /// <summary>
        ///   Number of InputsSupported
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(0)]
        [Range(0, 16)]
        public int NumOfInputsSupported { get; set; }

        /// <summary>
        ///   Number of Relays Supported
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(0)]
        [Range(0, 16)]
        public int NumOfRelaysSupported { get; set; }

        /// <summary>
        ///   Number of IO Expanders supported over bus
        /// </summary>
        [Required]
        [DataMember]
        [DefaultValue(0)]
        [Range(0, 8)]
        public int NumOfExpandersSupported { get; set; }

        /// <summary>
        ///   Firmware Device Type
        /// </summary>
        [DataMember]
        public FirmwareVersion.FirmwareDeviceType FirmwareDeviceType { get; set; }

        /// <summary>
        /// Builds a fully populated model in one call. Counts are copied as given, so numOfDoors 10
        /// is accepted here even though the Range limit is 8. Expanders and elevators are 0 when
        /// omitted, while the DefaultValue declared on NumOfElevatorsSupported is 1.
        /// </summary>
        public PanelModel(string name,
                          string description,
                          PanelClassification panelType,
                          FirmwareVersion.FirmwareDeviceType firmwareDeviceType,
                          bool motion,
                          bool wifi,
                          int numOfDoors,
                          int numOfReaders,
                          int numOfInputs,
                          int numOfRelays,
                          int numOfExpanders = 0,
                          int numOfElevatorsSupported = 0) {
            Name = name;
            FirmwareDeviceType = firmwareDeviceType;
            Description = description;
            // Goes through the enum setter, which writes the shared byte field, so PanelTypeVal
            // reflects it too.
            PanelType = panelType;
            HasIntegratedMotion = motion;
            HasIntegratedWifi = wifi;
            NumOfDoorsSupported = numOfDoors;
            NumOfReadersSupported = numOfReaders;
            NumOfInputsSupported = numOfInputs;
            NumOfRelaysSupported = numOfRelays;
            NumOfExpandersSupported = numOfExpanders;
            NumOfElevatorsSupported = numOfElevatorsSupported;
        }

        /// <summary>
        /// Leaves every member at its language default: null strings, false flags, zero counts and
        /// panel type 0. Serializers and object initializers can then fill the members one property
        /// at a time.
        /// </summary>
        public PanelModel() {}
    }
}
