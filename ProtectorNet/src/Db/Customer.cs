/*
 * Customer is a persisted record that holds one customer's settings. Its attributes serve several
 * consumers at once: ServiceStack OrmLite (Alias, Ignore), Entity Framework (Key, NotMapped,
 * Timestamp), DataContract serialization (DataMember, IgnoreDataMember), DataAnnotations
 * validation, a model binder (SupportsModelBinding) and panel change tracking (IgnorePanelChange).
 * Both constructors set the same defaults in code, because DefaultValue attributes never assign a
 * value. Each new instance also gets a fresh random AKey.
 */
using DataAnnotationsExtensions;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Alias maps the class to the "Customers" table for OrmLite.
	/// </summary>
	[DataContract]
	[Alias("Customers")]
	public class Customer : IDisplayable, IAmVersioned, IActor, IAffectPanelChanges
	{
		/// <summary>
		/// This is a constant All. It is neither stored by either ORM nor serialized.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges
		{
			get { return PanelChangeAffectsMethod.All; }
		}


		[DataMember]
		[Key]
		public int Id { get; set; }

		/// <summary>
		/// StringLength accepts null, so AccountNumber may be empty. When it is set, it must be 2
		/// to 30 characters long.
		/// </summary>
		[DataMember]
		[Common.Data.FieldDescription("SystemSettings_AccountNumber_Description")]
		[Common.Data.PlaceHolder("SystemSettings_AccountNumber_PlaceHolder")]
		[Display(Name = "SystemSettings_AccountNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[StringLength(30, MinimumLength = 2)]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string AccountNumber { get; set; }
		
		/// <summary>
		/// These raw key bytes are serialized but take no part in panel change tracking. The second
		/// constructor fills FKey, DKey and LKey. Neither constructor sets SKey.
		/// </summary>
		[DataMember]
		[IgnorePanelChange]
		public byte[] FKey { get; set; }
		[DataMember]
		[IgnorePanelChange]
		public byte[] LKey { get; set; }
		[DataMember]
		[IgnorePanelChange]
		public byte[] DKey { get; set; }
		[DataMember]
		[IgnorePanelChange]
		public byte[] SKey { get; set; }
		/// <summary>
		/// This is not serialized. Only the second constructor sets it, to the current UTC time.
		/// The parameterless constructor leaves it at DateTime.MinValue.
		/// </summary>
		[IgnoreDataMember]
		[IgnorePanelChange]
		public DateTime OriginalLicenseStartDate { get; set; }
		/// <summary>
		/// The Name value is required and may not contain any of the listed characters. For
		/// example, "Main Office" passes and "A&amp;B" fails.
		/// </summary>
		[DataMember]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
		[Required]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }
		[DataMember]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }
		/// <summary>
		/// Required is always satisfied on a non-nullable bool. The effective default is the true
		/// that both constructors assign.
		/// </summary>
		[DataMember]
		[Required]
		[Common.Data.FieldDescription("SystemSettings_SecureManualPin_Description")]
		[Common.Data.PlaceHolder("SystemSettings_SecureManualPin_PlaceHolder")]
		[Display(Name = "SystemSettings_SecureManualPin_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public bool SecureManualPin { get; set; }

		/// <summary>
		/// EF treats this as a store-generated row version and checks it on update, so a stale copy
		/// fails to save. It is not a DataMember, so it is not serialized.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		[IgnorePanelChange]
		public byte[] TimeStamp { get; set; }

		/// <summary>
		/// DealerName is limited to 255 characters and uses the same forbidden character set as
		/// Name and Description.
		/// </summary>
		[DataMember]
		[StringLength(255)]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
		
		[Common.Data.FieldDescription("Customer_DealerName_Description")]
		[Common.Data.PlaceHolder("Customer_DealerName_PlaceHolder")]
		[Display(Name = "Customer_DealerName_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
        public string DealerName { get; set; }

		/// <summary>
		/// The value must be all digits and 7 to 11 characters long. For example, "1234567" passes,
		/// while "123456" is too short and "123-4567" fails Digits.
		/// </summary>
		[DataMember]
		[StringLength(11, MinimumLength = 7)]
		[Digits]
		[Common.Data.FieldDescription("Customer_DealerPhoneNumber_Description")]
		[Common.Data.PlaceHolder("Customer_DealerPhoneNumber_PlaceHolder")]
		[Display(Name = "Customer_DealerPhoneNumber_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
        public string DealerPhoneNumber { get; set; }

		[DataMember]
		[StringLength(255)]
		[Email]
		[Common.Data.FieldDescription("Customer_DealerEmail_Description")]
		[Common.Data.PlaceHolder("Customer_DealerEmail_PlaceHolder")]
		[Display(Name = "Customer_DealerEmail_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string DealerEmail { get; set; }

		[DataMember]
		[StringLength(255)]
		[Common.Data.FieldDescription("Customer_DealerWebsite_Description")]
		[Common.Data.PlaceHolder("Customer_DealerWebsite_PlaceHolder")]
		[Display(Name = "Customer_DealerWebsite_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string DealerWebsite { get; set; }

		/// <summary>
		/// ServerAddress and ServerPort carry no IgnorePanelChange, unlike most settings here.
		/// ServerAddress is required and capped at 64 characters.
		/// </summary>
		[DataMember]
		[Display(Name = "CommunicationServer_ServerAddress_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[Required]
		[StringLength(64)]
		[Common.Data.PlaceHolder("CommunicationServer_ServerAddress_PlaceHolder")]
		[Common.Data.FieldDescription("CommunicationServer_ServerAddress_Description")]
		[SupportsModelBinding]
		public string ServerAddress { get; set; }
		/// <summary>
		/// The port must lie in 1 to 65535. The int default of 0 therefore fails validation until a
		/// port is set.
		/// </summary>
		[DataMember]
		[Display(Name = "CommunicationServer_ServerPort_Label", ResourceType = typeof (ModelFieldDescriptions))]
		[Required]
		[Range(1, 65535)]
		[Common.Data.FieldDescription("CommunicationServer_ServerPort_Description")]
		[Common.Data.PlaceHolder("CommunicationServer_ServerPort_PlaceHolder")]
		[SupportsModelBinding]
		public int ServerPort { get; set; }

		/// <summary>
		/// DefaultValue(true) only describes a default. No constructor sets this flag or
		/// NotifySystemAdminOfLicenseExpiry, so a new instance starts with both false.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		[Required]
		[System.ComponentModel.DefaultValue(true)]
		[IgnorePanelChange]
        public bool NotifyDealerOfLicenseExpiry { get; set; }

		[DataMember]
		[SupportsModelBinding]
		[Required]
		[System.ComponentModel.DefaultValue(true)]
		[IgnorePanelChange]
		public bool NotifySystemAdminOfLicenseExpiry { get; set; }

		/// <summary>
		/// The value is optional. Range skips null, so it is only checked, against 1 to 65535, when
		/// present.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		[IgnorePanelChange]
		[Range(1, 65535)]
        public int? DefaultSiteCode { get; set; }

		[IgnoreDataMember]
		[IgnorePanelChange]
        public DateTime? LUL { get; set; }

		/// <summary>
		/// A non-empty value here is what makes LDAPEnabled true.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		[IgnorePanelChange]
		public string LDAPFQDN { get; set; }
		/// <summary>
		/// The valid range is 1 to 120. The default of 10 comes from the constructors, not from the
		/// attribute.
		/// </summary>
		[DataMember]
		[System.ComponentModel.DefaultValue(10)]
		[SupportsModelBinding]
		[IgnorePanelChange]
		[Range(1, 120)]
		public int LDAPPollingTime { get; set; }
		/// <summary>
		/// The valid range is 4 to 9. The default of 5 comes from the constructors.
		/// </summary>
		[DataMember]
		[System.ComponentModel.DefaultValue(5)]
		[SupportsModelBinding]
		[IgnorePanelChange]
        [Range(4, 9)]
		public int LDAPAutoGeneratedPinSize { get; set; }
		/// <summary>
		/// The placeholder is literal text rather than a resource key like the other placeholders.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		[Common.Data.PlaceHolder("OU=My, OU=Custom, OU=Path")]
		[IgnorePanelChange]
		public string LDAPGroupRootOU { get; set; }
		[DataMember]
		[IgnorePanelChange]
		public DateTime? LastLDAPSync { get; set; }

		/// <summary>
		/// This is computed on each read and never stored or serialized. Null or "" gives false,
		/// and any other LDAPFQDN gives true.
		/// </summary>
		[NotMapped]
		[Ignore]
		[IgnorePanelChange]
		public bool LDAPEnabled
		{
			get
			{
				return !string.IsNullOrEmpty(LDAPFQDN);
			}
		}

		/// <summary>
		/// The value is 16 random bytes from a new Guid, regenerated in every constructor call. It
		/// is not serialized and has no IgnorePanelChange marker.
		/// </summary>
		[IgnoreDataMember]
		public byte[] AKey { get; set; }

		/// <summary>
		/// Navigation members are skipped by OrmLite and serialization. They are virtual so EF can
		/// override them.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[Bindable(false)]
		[IgnorePanelChange]
		public virtual ProtectorNet.Db.EmailConfiguration EmailConfiguration { get; set; }
		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<User> Users { get; set; }
		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<Administrator> Administrators { get; set; }
        [Ignore]
        [IgnoreDataMember]
		[IgnorePanelChange]
        public virtual ICollection<Site> Sites { get; set; }
		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<UserDescriptionField> UserDescriptionFields { get; set; }
		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<Reader> Readers { get; set; }
        [Ignore]
        [IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<SecurityLevel> SecurityLevels { get; set; }

		/// <summary>
		/// Neither constructor creates Cards, Notifications, Partitions or SecurityLevels. They
		/// stay null until assigned or loaded.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<Card> Cards { get; set; }

		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<DBNotification> Notifications { get; set; }

		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<Partition> Partitions { get; set; }

		/// <summary>
		/// The three Allow LDAP flags are set to true by both constructors.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		[System.ComponentModel.DefaultValue(true)]
		[IgnorePanelChange]
		public bool AllowLDAPAuthentication { get; set; }
		[DataMember]
		[SupportsModelBinding]
		[System.ComponentModel.DefaultValue(true)]
		[IgnorePanelChange]
		public bool AllowLDAPGroupSync { get; set; }
		[DataMember]
		[SupportsModelBinding]
		[System.ComponentModel.DefaultValue(true)]
		[IgnorePanelChange]
		public bool AllowLDAPCustomFieldSync { get; set; }
		[Ignore]
		[IgnoreDataMember]
		[IgnorePanelChange]
		public virtual ICollection<LDAPCredentialConfigurationItem> LDAPCredentialConfigurationItems { get; set; }

		/// <summary>
		/// The parameterless constructor creates the empty collections and defaults. It leaves
		/// Name, the keys and OriginalLicenseStartDate unset.
		/// </summary>
		public Customer()
		{
			Sites = new List<Site>();
			Users = new List<User>();
			UserDescriptionFields = new List<UserDescriptionField>();
			Readers = new List<Reader>();
			Administrators = new List<Administrator>();

			SecureManualPin = true;
			LDAPPollingTime = 10;
			LDAPCredentialConfigurationItems = new List<LDAPCredentialConfigurationItem>();
			AllowLDAPAuthentication = true;
			AllowLDAPCustomFieldSync = true;
			AllowLDAPGroupSync = true;
			LDAPAutoGeneratedPinSize = 5;

			AKey = Guid.NewGuid().ToByteArray();
		}

		/// <summary>
		/// The parameter order is fKey, dKey, lKey, which differs from the property order. Callers
		/// must pass the keys positionally in that order.
		/// </summary>
		public Customer(string name, string description, byte[] fKey, byte[] dKey, byte[] lKey)
		{
			Name = name;
			Description = description;
			FKey = fKey;
			DKey = dKey;
			LKey = lKey;
			OriginalLicenseStartDate = DateTime.UtcNow;
		
			SecureManualPin = true;

			Sites = new List<Site>();
			Users = new List<User>();
			UserDescriptionFields = new List<UserDescriptionField>();
			Readers = new List<Reader>();
			Administrators = new List<Administrator>();
			LDAPPollingTime = 10;
			LDAPCredentialConfigurationItems = new List<LDAPCredentialConfigurationItem>();
			AllowLDAPAuthentication = true;
			AllowLDAPCustomFieldSync = true;
			AllowLDAPGroupSync = true;
			LDAPAutoGeneratedPinSize = 5;
			AKey = Guid.NewGuid().ToByteArray();
		}
	}
}
