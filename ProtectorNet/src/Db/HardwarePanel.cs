/*
 * Defines the database record for one door hardware panel. Its attributes tie it to several
 * frameworks at once: the Entity Framework style Key/Column/NotMapped/ForeignKey, ServiceStack's
 * Alias/Ignore, DataContract serialization, and the project's model binder and field-description
 * attributes. Each enum-typed setting is kept in a private byte field with two views: a byte "Val"
 * property mapped to the table column, and an enum property that is NotMapped and not serialized.
 * Writing either view changes the other at once. Validation runs in two layers: data-annotation
 * attributes on each property, then IValidatableObject.Validate, which adds connectivity, Wi-Fi
 * and IP-syntax checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ProtectorNet.Common.Data;
using System.ComponentModel.DataAnnotations.Schema;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;
using ProtectorNet.Db.Validators;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using ProtectorNet.Resources;
using ProtectorNet.Common;

namespace ProtectorNet.Db
{
  /// <summary>
  /// The ServiceStack alias points this type at the "HardwarePanels" table. The DataContract
  /// attribute means only members marked DataMember go into data-contract serialization;
  /// IgnoreDataMember members such as the enum views, AesKey and WifiPassphrase stay out.
  /// </summary>
  [Serializable]
  [DataContract]
  [ServiceStack.DataAnnotations.Alias("HardwarePanels")]
	public class HardwarePanel : IDisplayable, ISoftDeletable, IBelongToACustomer, IAmVersioned, ISupportDefaultValues, IActor, IValidatableObject, IBelongToAPartition, IAffectPanelChanges{ 
		/// <summary>
		/// Tagged IgnorePanelChange, like the other status-style fields below, unlike the device
		/// settings such as LcdBackLightDuty.
		/// </summary>
		[ModelBinder.SupportsModelBinding]
		[Required]
		[DataMember]
		[IgnorePanelChange]
		public bool Installed {get;set;}

		/// <summary>
		/// Every instance returns the same value, PanelRestart. The Ignore, IgnoreDataMember and
		/// NotMapped attributes keep it out of both ORMs and serialization, so it exists only for
		/// IAffectPanelChanges.
		/// </summary>
		[Ignore]
			[IgnoreDataMember]
			[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges 
		{
			get {
				return PanelChangeAffectsMethod.PanelRestart;
			} 
		}

		[Key]
		[DataMember]
		[Bindable(false)]//Make sure that mass assignment does not set id
		public int Id {get;set;}

    /// <summary>
    /// Must be 6 to 60 characters long and free of every character in the list. For example,
    /// "Lobby" fails on length (5), and "Door #1" fails because of '#'.
    /// </summary>
    [Required]
		[StringLength(60, MinimumLength = 6)]
		[DataMember]
		[ProtectorNet.Db.Validators.MayNotContainValidator(new char[]{ '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("DoorPanel_Name_Description")]
		[PlaceHolder("DoorPanel_Name_PlaceHolder")]
    [Display(Name = "DoorPanel_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		[IgnorePanelChange]
		public string Name {get;set;}

    /// <summary>
    /// Only a 64-character limit applies here. Validate does not parse this as an IP address, so it
    /// can hold a host name.
    /// </summary>
    [StringLength(64)]
    [DataMember]
    [ModelBinder.SupportsModelBinding]
    public string OverrideServerAddress {get;set;}

		/// <summary>
		/// Optional, up to 255 characters, with the same forbidden-character list as Name. Null and
		/// empty values pass, because length and content checks only apply to a present value.
		/// </summary>
		[StringLength(255)]
		[DataMember]
		[DefaultValue(null)]
		[ProtectorNet.Db.Validators.MayNotContainValidator(new char[]{ '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[FieldDescription("DoorPanel_Description_Description")]
		[PlaceHolder("DoorPanel_Description_PlaceHolder")]
    [Display(Name = "DoorPanel_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		[IgnorePanelChange]
		public string Description {get;set;}

		/// <summary>
		/// A percentage from 0 to 100. The DefaultValue of 50 is metadata only: a
		/// DefaultValueAttribute never assigns the property, so a new instance holds 0 until
		/// something reads the attribute.
		/// </summary>
		[Required]
		[DefaultValue(50)]
		[Range(0,100)]
		[DataMember]
		[UnitType(UnitTypes.Generic, 1, 1)]
		[FieldDescription("DoorPanel_LcdBackLightDuty_Description")]
		[PlaceHolder("DoorPanel_LcdBackLightDuty_PlaceHolder")]
    [Display(Name = "DoorPanel_LcdBackLightDuty_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public int LcdBackLightDuty {get;set;}

		/// <summary>
		/// Time in seconds, limited to 0–254. The 120 default is metadata, like the other
		/// DefaultValue attributes here.
		/// </summary>
		[DataMember]
		[Required]
		[DefaultValue(120)]
		[Range(0,254)]
		[UnitType(UnitTypes.Seconds, 1, 1)]
		[FieldDescription("DoorPanel_LcdBackLightOnTime_Description")]
		[PlaceHolder("DoorPanel_LcdBackLightOnTime_PlaceHolder")]
    [Display(Name = "DoorPanel_LcdBackLightOnTime_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public int LcdBackLightOnTime {get;set;}

		[DataMember]
		[DefaultValue(true)]
		[FieldDescription("DoorPanel_TamperSensorEnabled_Description")]
		[PlaceHolder("DoorPanel_TamperSensorEnabled_PlaceHolder")]
    [Display(Name = "DoorPanel_TamperSensorEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public bool TamperSensorEnabled {get;set;}

		/// <summary>
		/// A sensitivity level from 0 to 255. Together with the Generic unit type, this range lets
		/// it fit in one byte.
		/// </summary>
		[DataMember]
		[Required]
		[DefaultValue(30)]
		[Range(0,255)]
		[UnitType(UnitTypes.Generic, 1, 1)]
		[FieldDescription("DoorPanel_TamperSensorSensitivity_Description")]
		[PlaceHolder("DoorPanel_TamperSensorSensitivity_PlaceHolder")]
    [Display(Name = "DoorPanel_TamperSensorSensitivity_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public int TamperSensorSensitivity {get;set;}

		[DataMember]		
		[Required]
		[DefaultValue(true)]
		[FieldDescription("DoorPanel_IntegratedMotionEnabled_Description")]
		[PlaceHolder("DoorPanel_IntegratedMotionEnabled_PlaceHolder")]
    [Display(Name = "DoorPanel_IntegratedMotionEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public bool IntegratedMotionEnabled {get;set;}

		/// <summary>
		/// Shared storage for LcdBackLightModeVal and LcdBackLightMode. Both properties read and
		/// write only this field, so they can never disagree.
		/// </summary>
		private byte backlightMode;
		
		[Required]
		[DisplayName("LcdBackLightMode")]
		[Column("LcdBackLightMode")]
		[Alias("LcdBackLightMode")]
		[DataMember]
		[FieldDescription("DoorPanel_LcdBackLightMode_Description")]
		[PlaceHolder("DoorPanel_LcdBackLightMode_PlaceHolder")]
    [Display(Name = "DoorPanel_LcdBackLightMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte LcdBackLightModeVal{
			get {
				return backlightMode;
			}
			
			set {
				backlightMode = value;
			}
		}
		
		/// <summary>
		/// The enum view casts the stored byte with no check. A column value that matches no
		/// LcdBackLightMode member, say 9, comes back as (LcdBackLightMode)9 instead of failing.
		/// </summary>
		[NotMapped]
		[IgnoreDataMember]
		[DefaultValue(LcdBackLightMode.Automatic)]
		[FieldDescription("DoorPanel_LcdBackLightMode_Description")]
		[PlaceHolder("DoorPanel_LcdBackLightMode_PlaceHolder")]
    [Display(Name = "DoorPanel_LcdBackLightMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public LcdBackLightMode LcdBackLightMode {
			get {
				return (LcdBackLightMode)backlightMode;
			}
			set { 	
				backlightMode = (byte)value; 
			}
		} 

		/// <summary>
		/// Backing byte for ConnectionModeVal (the mapped column) and ConnectionMode (the enum).
		/// ValidateConnectivityOptions reads it through the enum view to decide whether static
		/// addressing is in use.
		/// </summary>
		private byte connectionMode;

		[Required]
		[DisplayName("ConnectionMode")]
		[Column("ConnectionMode")]
		[Alias("ConnectionMode")]
		[DataMember]
		[FieldDescription("DoorPanel_ConnectionMode_Description")]
		[PlaceHolder("DoorPanel_ConnectionMode_PlaceHolder")]
    [Display(Name = "DoorPanel_ConnectionMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte ConnectionModeVal{
			get {
				return connectionMode;
			}
			
			set {
				connectionMode = value;
			}
		}
		
		[NotMapped]
		[IgnoreDataMember]
		[DefaultValue(TCPConnectionMode.DHCP)]
		[FieldDescription("DoorPanel_ConnectionMode_Description")]
		[PlaceHolder("DoorPanel_ConnectionMode_PlaceHolder")]
    [Display(Name = "DoorPanel_ConnectionMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public TCPConnectionMode ConnectionMode {
			get {
				return (TCPConnectionMode)connectionMode;
			}
			set { 	
				connectionMode = (byte)value; 
			}
		} 
		
		/// <summary>
		/// Backing byte for RunningModeVal and RunningMode.
		/// </summary>
		private byte runningMode;
		
		/// <summary>
		/// Range(0,1) applies only to this byte view. So the column validates only for PanelRunMode
		/// members whose value is 0 or 1.
		/// </summary>
		[Required]
		[DisplayName("RunningMode")]
		[Column("RunningMode")]
		[Alias("RunningMode")]
		[DataMember]
		[Range(0,1)]
		[FieldDescription("DoorPanel_RunningMode_Description")]
		[PlaceHolder("DoorPanel_RunningMode_PlaceHolder")]
    [Display(Name = "DoorPanel_RunningMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte RunningModeVal{
			get {
				return runningMode;
			}
			set {
				runningMode = value;
			}
		}

		/// <summary>
		/// The enum view is declared ahead of its backing field httpServerMode. Field order does
		/// not matter in C#, so the getter and setter still share that field with
		/// HTTPServerModeVal.
		/// </summary>
		[NotMapped]
		[IgnoreDataMember]
		[Required]
		[DefaultValue(HTTPServerRunMode.AlwaysOn)]
		[FieldDescription("DoorPanel_HTTPServerMode_Description")]
		[PlaceHolder("DoorPanel_HTTPServerMode_PlaceHolder")]
    [Display(Name = "DoorPanel_HTTPServerMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public HTTPServerRunMode HTTPServerMode {
			get {
				return (HTTPServerRunMode)httpServerMode;
			}
			set { 	
				httpServerMode = (byte)value; 
			}
		} 

		private byte httpServerMode;

		[Required]
		[DisplayName("HTTPServerMode")]
		[Column("HTTPServerMode")]
		[Alias("HTTPServerMode")]
		[DataMember]
		[FieldDescription("DoorPanel_HTTPServerMode_Description")]
		[PlaceHolder("DoorPanel_HTTPServerMode_PlaceHolder")]
    [Display(Name = "DoorPanel_HTTPServerMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte HTTPServerModeVal {
			get {
				return httpServerMode;
			}
			set{
				 httpServerMode = value;
			}
		}
		
		[NotMapped]
		[IgnoreDataMember]
		[Required]
		[DefaultValue(PanelRunMode.Regular)]
		[FieldDescription("DoorPanel_RunningMode_Description")]
		[PlaceHolder("DoorPanel_RunningMode_PlaceHolder")]
    [Display(Name = "DoorPanel_RunningMode_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public PanelRunMode RunningMode {
			get {
				return (PanelRunMode)runningMode;
			}
			set {
				runningMode = (byte)value;
			}
		} 
		
		[StringLength(15)]
		[DataMember]
		[DefaultValue(null)]
		[FieldDescription("DoorPanel_PanelIPAddress_Description")]
		[PlaceHolder("DoorPanel_PanelIPAddress_PlaceHolder")]
    [Display(Name = "DoorPanel_PanelIPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string PanelIPAddress{get;set;}

		[StringLength(15)]
		[DataMember]
		[DefaultValue(null)]
		[FieldDescription("DoorPanel_PanelSubnetMask_Description")]
		[PlaceHolder("DoorPanel_PanelSubnetMask_PlaceHolder")]
    [Display(Name = "DoorPanel_PanelSubnetMask_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string PanelSubnetMask{get;set;}

		[StringLength(15)]
		[DataMember]
		[DefaultValue(null)]
		[FieldDescription("DoorPanel_GatewayIPAddress_Description")]
		[PlaceHolder("DoorPanel_GatewayIPAddress_PlaceHolder")]
    [Display(Name = "DoorPanel_GatewayIPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string GatewayIPAddress{get;set;}

		[StringLength(15)]
		[DataMember]
		[DefaultValue(null)]
		[FieldDescription("DoorPanel_DnsIPAddress_Description")]
		[PlaceHolder("DoorPanel_DnsIPAddress_PlaceHolder")]
    [Display(Name = "DoorPanel_DnsIPAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string DnsIPAddress{get;set;}

		/// <summary>
		/// Exactly 12 characters, so a colon-separated form such as "00:11:22:AA:BB:CC" (17
		/// characters) fails the length check before MacAddressValidator's own rules matter.
		/// </summary>
		[DataMember]
		[StringLength(12, MinimumLength = 12)]		
		[MacAddressValidator]
		[Required]		
		[FieldDescription("DoorPanel_PanelMacAddress_Description")]
		[PlaceHolder("DoorPanel_PanelMacAddress_PlaceHolder")]
    [Display(Name = "DoorPanel_PanelMacAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string PanelMacAddress{get;set;}

		/// <summary>
		/// Derived from DeletedOn: a timestamp means soft-deleted, null means active. It has no
		/// setter and is excluded from both ORMs, so DeletedOn is the only stored state.
		/// </summary>
		[NotMapped]
		[ServiceStack.DataAnnotations.Ignore]
		[Bindable(false)]		
		public bool Deleted{
			get {
				return DeletedOn.HasValue;
			}
		}

		/// <summary>
		/// Setting this marks the panel deleted through Deleted; clearing it back to null restores
		/// it.
		/// </summary>
		[Bindable(false)]
		public DateTime? DeletedOn{get;set;}

		private byte aesFlagVal;
		
		/// <summary>
		/// The enum view over aesFlagVal. Unlike the other enum views it is a DataMember, so it is
		/// serialized alongside AesFlagVal.
		/// </summary>
		[NotMapped]
		[DataMember]
		[Bindable(false)]
		[DefaultValue(AESMode.Disabled)]
		[FieldDescription("DoorPanel_AesFlag_Description")]
		[PlaceHolder("DoorPanel_AesFlag_PlaceHolder")]
    [Display(Name = "DoorPanel_AesFlag_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public AESMode AesFlag {
			get {
				return (AESMode)aesFlagVal;
			}
			set {				
				aesFlagVal = (byte)value;
			}
		}
		
		[Required]
		[DisplayName("AesFlag")]
		[Column("AesFlag")]
		[DataMember]
		[Alias("AesFlag")]
		[FieldDescription("DoorPanel_AesFlag_Description")]
		[PlaceHolder("DoorPanel_AesFlag_PlaceHolder")]
    [Display(Name = "DoorPanel_AesFlag_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte AesFlagVal {
			get {
				return aesFlagVal;
			}
			set {				
				aesFlagVal = value;
			}
		}

		/// <summary>
		/// Up to 32 characters and left out of data-contract serialization by IgnoreDataMember. It
		/// carries no SupportsModelBinding attribute.
		/// </summary>
		[StringLength(32)]
		[IgnoreDataMember]
		[DefaultValue(null)]
		[FieldDescription("DoorPanel_AesKey_Description")]
		[PlaceHolder("DoorPanel_AesKey_PlaceHolder")]
    [Display(Name = "DoorPanel_AesKey_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public string AesKey {get;set;}

		/// <summary>
		/// A numeric value from 0 to 9999, so four digits at most; for example 12345 fails Range.
		/// It is set through the constructor.
		/// </summary>
		[Required]
		[DataMember]
		[Bindable(false)]
		[Range(0,9999)]
		[FieldDescription("DoorPanel_PanelPassword_Description")]
		[PlaceHolder("DoorPanel_PanelPassword_PlaceHolder")]
    [Display(Name = "DoorPanel_PanelPassword_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public int PanelPassword {get; set;}

		/// <summary>
		/// Marked as a row version with ConcurrencyCheck and Timestamp. Entity Framework includes
		/// it in the update condition, so saving a stale copy raises a concurrency error instead of
		/// silently overwriting.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp {get;set;}

		[IgnoreDataMember]
		[Bindable(false)]
		[FieldDescription("DoorPanel_PanelModel_Description")]
    [Display(Name = "DoorPanel_PanelModel_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ServiceStack.DataAnnotations.Ignore]
		public virtual PanelModel PanelModel {get;set;}

    /// <summary>
    /// The foreign key for the PanelModel navigation. ValidateWIfiSettings depends on that
    /// navigation being loaded, not on this id.
    /// </summary>
    [Required]
		[DisplayName("PanelModel")]
		[ForeignKey("PanelModel")]
		[DataMember]
		[Bindable(false)]
		[FieldDescription("DoorPanel_PanelModel_Description")]
    [Display(Name = "DoorPanel_PanelModel_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public int PanelModelId {get;set;}

		// Internal values (not exposed to the model editor)
		[DataMember]
		[PanelChangeTracker.IgnorePanelChange]
		public string LastFirmwareVersion {get;set;}

		[DataMember]
		[PanelChangeTracker.IgnorePanelChange]
		public DateTime? LastConnectDate {get;set;}

		[DataMember]
		[PanelChangeTracker.IgnorePanelChange]
		public bool FirmwareOutOfDate {get;set;}

		/// <summary>
		/// A flag stored next to the per-bit-length card format selections that follow. Each
		/// selection's DefaultValue is metadata only.
		/// </summary>
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(false)]
		public bool OverrideSitesCardFormats {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat26Bit.HIDStandard)]
		public CardFormat26Bit CardFormat26Bit {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat32Bit.Kantech)]
		public CardFormat32Bit CardFormat32Bit {get;set;}
		
		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat33Bit.DSX)]
		public CardFormat33Bit CardFormat33Bit {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat34Bit.HID)]
		public CardFormat34Bit CardFormat34Bit {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat35Bit.XceedID)]
		public CardFormat35Bit CardFormat35Bit {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat36Bit.KeyscanIndala)]
		public CardFormat36Bit CardFormat36Bit {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat37Bit.XceedID)]
		public CardFormat37Bit CardFormat37Bit {get;set;}

		[DataMember]
		[ModelBinder.SupportsModelBinding]
		[DefaultValue(CardFormat39Bit.KantechXSF)]
		public CardFormat39Bit CardFormat39Bit {get;set;}

		/// <summary>
		/// Ignored by ServiceStack but not marked NotMapped, so only the Entity Framework side sees
		/// this as a navigation. Being virtual lets it load lazily through a proxy.
		/// </summary>
		[ServiceStack.DataAnnotations.Ignore]
		public virtual ICollection<DoorBase> Doors {get;set;}

		[DataMember]
		[PanelChangeTracker.IgnorePanelChange]
		public string LastKnownIPAddress {get;set;}

		[DataMember]
		[PanelChangeTracker.IgnorePanelChange]
		[ModelBinder.SupportsModelBinding]
		public bool SuppressUnknownCardFormatEvents {get;set;}

		[DataMember]
		[PanelChangeTracker.IgnorePanelChange]
		[ModelBinder.SupportsModelBinding]
		public bool SuppressInvalidCardFormatEvents {get;set;}

		[ServiceStack.DataAnnotations.Ignore]
        [Bindable(false)]
		[IgnoreDataMember]
		public virtual Customer Customer {get;set;}

		/// <summary>
		/// The foreign key behind Customer. The constructor sets the Customer object, not this id.
		/// </summary>
		[Required]		
		[DisplayName("Customer")]
		[ForeignKey("Customer")]
		[DataMember]
		[Bindable(false)]
		public int CustomerId {get;set;}
	
		[ServiceStack.DataAnnotations.Ignore]
	    [IgnoreDataMember]
		public virtual Partition Partition {get;set;}
		
		/// <summary>
		/// The foreign key behind Partition. Unlike CustomerId, it has no Bindable(false)
		/// attribute.
		/// </summary>
		[Required]		
		[DisplayName("Partition")]
		[ForeignKey("Partition")]
		[DataMember]
		public int PartitionId {get;set;}

		/// <summary>
		/// The foreign key behind the Site navigation, which is assigned in the constructor.
		/// </summary>
		[DisplayName("Site")]
		[ForeignKey("Site")]
		[DataMember]
		[Required]
		[FieldDescription("DoorPanel_SiteId_Description")]
		[PlaceHolder("DoorPanel_SiteId_PlaceHolder")]
    [Display(Name = "DoorPanel_SiteId_Label", ResourceType = typeof(ModelFieldDescriptions))]
		public int SiteId {get;set;}

		[Bindable(false)]
		[ServiceStack.DataAnnotations.Ignore]
		public virtual Site Site {get;set;}

		[ServiceStack.DataAnnotations.Ignore]
		public virtual ICollection<Reader> Readers {get;set;}

		/// <summary>
		/// Allows 0 to 8 IO8 expander modules, with a default of none.
		/// </summary>
		[Range(0,8)]
		[DataMember]
		[DefaultValue(0)]		
		[FieldDescription("ElevatorPanel_NumberOfIO8Expanders_Description")]
		[PlaceHolder("ElevatorPanel_NumberOfIO8Expanders_PlaceHolder")]
    [Display(Name = "ElevatorPanel_NumberOfIO8Expanders_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public int NumberOfIO8Expanders {get;set;}

		/// <summary>
		/// Relay and input configuration rows hang off the panel as Entity Framework navigations.
		/// ServiceStack ignores them, as it does Doors and Readers.
		/// </summary>
		[ServiceStack.DataAnnotations.Ignore]
		public virtual ICollection<PanelInputConfiguration> InputConfigurationItems {get;set;}

		[ServiceStack.DataAnnotations.Ignore]
		public virtual ICollection<PanelRelayConfiguration> RelayConfigurationItems {get;set;}
		
		/// <summary>
		/// Assigns navigation objects and scalar settings but none of the foreign-key id fields.
		/// Those are expected to come from the ORM when the related objects are attached.
		/// </summary>
		public HardwarePanel (Customer customer, Partition partition, PanelModel model, Site site, string name, string description, string macAddress, int password)
		{
			Customer = customer;
			Partition = partition;
			Name = name;
			PanelMacAddress = macAddress;
			Description = description;
			PanelModel = model;
			Site = site;
			PanelPassword = password;
			// Called last so it sees the assigned values. Because it is virtual, an override in a
			// derived class runs before that class's own constructor body.
			SetDefaults();
		}
		
		/// <summary>
		/// Leaves every member at its CLR default (0, false, null) and does not call SetDefaults.
		/// </summary>
		public HardwarePanel() {}
		
		/// <summary>
		/// Does nothing at this level. It is the hook for ISupportDefaultValues.
		/// </summary>
		public virtual void SetDefaults () {

		}
		
		/// <summary>
		/// Runs after the attribute checks have passed, as the IValidatableObject contract
		/// requires. It combines three sources of results in a fixed order: connectivity problems,
		/// then Wi-Fi problems, then one "Invalid IP Address" result per malformed address field.
		/// An empty list means the panel is valid.
		/// </summary>
		public IEnumerable<ValidationResult> Validate (ValidationContext validationContext)
		{
			List<ValidationResult> ret = new List<ValidationResult>();
			
			//Now we also need to validate the Connection Mode.
			ret.AddRange(ValidateConnectivityOptions(validationContext));
			
			// Returns nothing unless the PanelModel navigation is loaded. So a panel validated
			// with only PanelModelId set skips every Wi-Fi check.
			ret.AddRange(ValidateWIfiSettings(validationContext));
			
			// Field names are matched as strings against property names, so renaming one of these
			// properties without updating this array silently drops its check.
			foreach(var ipField in new []{"PanelIPAddress", "PanelSubnetMask", "GatewayIPAddress", "DnsIPAddress" }) {
			
				// Looks up properties on the runtime type, so a derived class's property of the
				// same name is found as well. A name that matches nothing yields null and is
				// skipped.
				var prop = this.GetType().GetProperties().Where(a => a.Name == ipField).FirstOrDefault();
			
				if(prop != null) {
					var value = prop.GetValue(this, null) as string;
					IPAddress address;
					if(!string.IsNullOrEmpty(value) && !IPAddress.TryParse(value, out address))
					{
						ret.Add(new ValidationResult("Invalid IP Address", new [] { ipField }));
					}
				}
			}
            return ret;
		}		

		/// <summary>Ensures basic consitencies for wifi settings.</summary>
		/// <param name="validationContext">Validation context.</param>
		/// <returns>Validation results</returns>
		IEnumerable<ValidationResult> ValidateWIfiSettings (ValidationContext validationContext)
		{
			List<ValidationResult> ret = new List<ValidationResult>();
			
			// The checks apply only to models reporting integrated Wi-Fi. Otherwise WifiSSID and
			// WifiPassphrase may stay empty.
			if(PanelModel != null && PanelModel.HasIntegratedWifi) {
				
				if(string.IsNullOrEmpty(WifiSSID)) {
					ret.Add(new ValidationResult("Wifi SSID Is Required", new [] { "WifiSSID" }));	
				}
				
				// Every security type other than None (open) requires a passphrase. An SSID is required
				// whatever the security type.
				if (WifiSecurityType != WifiSecurityType.None) {
					//For all secured types we need to require key
					if(string.IsNullOrEmpty(WifiPassphrase)) {
						ret.Add(new ValidationResult("Wifi Passphrase Is Required", new [] { "WifiPassphrase" }));	
					}					
				}
				
			}
			
			return ret;
		}
		
		/// <summary>
		/// Results from this method carry no member names, so they attach to the object as a whole
		/// rather than to PanelIPAddress or PanelSubnetMask.
		/// </summary>
		IEnumerable<ValidationResult> ValidateConnectivityOptions (ValidationContext validationContext)
		{
			List<ValidationResult> ret = new List<ValidationResult>();
			
			// Only Static mode needs addresses: IP and subnet are required, while gateway and DNS
			// stay optional. Any other mode, such as DHCP, adds nothing.
			if(ConnectionMode == TCPConnectionMode.Static) {
				if(string.IsNullOrEmpty(PanelIPAddress))
					ret.Add(new ValidationResult("Panel IP Address is required in Static Mode"));
				if(string.IsNullOrEmpty(PanelSubnetMask))
					ret.Add(new ValidationResult("Panel Subnet Massk is required in Static Mode"));
			}
			
			return ret;
		}
		
		[Required]
		[DataMember]
		[DefaultValue(false)]
		[FieldDescription("DoorPanel_WifiDisablePowerSaving_Description")]
		[PlaceHolder("DoorPanel_WifiDisablePowerSaving_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiDisablePowerSaving_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public bool WifiDisablePowerSaving {get;set;}

		[StringLength(32)]
		[DataMember]
		[FieldDescription("DoorPanel_WifiSSID_Description")]
		[PlaceHolder("DoorPanel_WifiSSID_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiSSID_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string WifiSSID{get;set;}
		
		/// <summary>
		/// Left out of data-contract serialization, though model binding can still set it.
		/// ValidateWIfiSettings requires it unless the security type is None.
		/// </summary>
		[IgnoreDataMember]
		[FieldDescription("DoorPanel_WifiPassphrase_Description")]
		[PlaceHolder("DoorPanel_WifiPassphrase_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiPassphrase_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public string WifiPassphrase{get;set;}

		[Required]
		[DataMember]
		[DefaultValue(false)]
		[FieldDescription("DoorPanel_WifiHiddenSSID_Description")]
		[PlaceHolder("DoorPanel_WifiHiddenSSID_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiHiddenSSID_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public bool WifiHiddenSSID {get;set;}

		/// <summary>
		/// Backing byte for WifiNetworkTypeVal and the WifiNetworkType enum view.
		/// </summary>
		private byte wifiNetworkType;

		[NotMapped]
		[IgnoreDataMember]
		[DefaultValue(WifiNetworkType.Infrastructure)]
		[FieldDescription("DoorPanel_WifiNetworkType_Description")]
		[PlaceHolder("DoorPanel_WifiNetworkType_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiNetworkType_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public WifiNetworkType WifiNetworkType {
			get {
				return (WifiNetworkType)wifiNetworkType;
			}
			set {
				wifiNetworkType = (byte)value;
			}
		} 		

		/// <summary>
		/// Backing byte for WifiSecurityTypeVal and WifiSecurityType. ValidateWIfiSettings reads it
		/// through the enum view.
		/// </summary>
		private byte wifiSecurityType;

		[Required]
		[DisplayName("WifiNetworkType")]
		[Column("WifiNetworkType")]
		[Alias("WifiNetworkType")]
		[DataMember]
		[FieldDescription("DoorPanel_WifiNetworkType_Description")]
		[PlaceHolder("DoorPanel_WifiNetworkType_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiNetworkType_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte WifiNetworkTypeVal {
			get {
				return wifiNetworkType;
			}
			set {
				 wifiNetworkType = value;
			}
		}

		/// <summary>
		/// WPAAuto is only the declared default. A fresh instance holds byte 0 until something
		/// assigns it, so it reads as whichever member has value 0.
		/// </summary>
		[DefaultValue(WifiSecurityType.WPAAuto)]
		[NotMapped]
		[IgnoreDataMember]
		[FieldDescription("DoorPanel_WifiSecurityType_Description")]
		[PlaceHolder("DoorPanel_WifiSecurityType_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiSecurityType_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public WifiSecurityType WifiSecurityType {
			get {
				return (WifiSecurityType)wifiSecurityType;
			}
			set {
				wifiSecurityType = (byte)value;
			}
		}

		[Required]
		[DisplayName("WifiSecurityType")]
		[Column("WifiSecurityType")]
		[Alias("WifiSecurityType")]
		[DataMember]
		[FieldDescription("DoorPanel_WifiSecurityType_Description")]
		[PlaceHolder("DoorPanel_WifiSecurityType_PlaceHolder")]
    [Display(Name = "DoorPanel_WifiSecurityType_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[ModelBinder.SupportsModelBinding]
		public byte WifiSecurityTypeVal {
			get {
				return wifiSecurityType;
			}
			set {
				 wifiSecurityType = value;
			}
		}
	}
}
