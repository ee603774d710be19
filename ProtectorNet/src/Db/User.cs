/*
 * Maps an access-control user to storage and serialization: names, an optional validity date
 * range, permission flags, a required security level and customer, and collections of cards,
 * privilege groups, custom field values and partitions. Entity Framework attributes and
 * ServiceStack attributes sit side by side, and Deleted is derived from DeletedOn. Validate checks
 * that the date range is in order. GetPartitionIds merges partitions the context tracks in memory
 * with those stored for this user's Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	[Serializable]
	[DataContract]
	[Alias("Users")]
	public class User : ISoftDeletable, IAmVersioned, IActor, IValidatableObject,IBelongToACustomer,IAffectPanelChanges,IBelongToManyPartitions
	{
		/// <summary>
		/// Returns the same three flags, combined with bitwise OR, for every instance and reads no
		/// state. So every user counts as affecting full customer, full panel and short event
		/// changes.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		[NotMapped]
		public PanelChangeAffectsMethod AffectsChanges
		{
			get
			{
				return PanelChangeAffectsMethod.FullCustomer | PanelChangeAffectsMethod.FullPanel |
					   PanelChangeAffectsMethod.ShortEvent;
			}

		}

		[Key]
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Required with a length of 1 to 60, and Required on a string also rejects an empty value.
		/// The character list passed to MayNotContainValidator is repeated verbatim on LastName, so
		/// editing one list does not change the other.
		/// </summary>
		[Required]
		[StringLength(60, MinimumLength = 1)]
		[DataMember]
        [MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
        [FieldDescription("User_FirstName_Description")]
        [PlaceHolder("User_FirstName_PlaceHolder")]
        [Display(Name = "User_FirstName_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [SupportsModelBinding]

        [IgnorePanelChange]

		public string FirstName { get; set; }

		[Required]
		[StringLength(60, MinimumLength = 1)]
		[DataMember]
		[MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
		[FieldDescription("User_LastName_Description")]
		[PlaceHolder("User_LastName_PlaceHolder")]
		[Display(Name = "User_LastName_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		[IgnorePanelChange]

		public string LastName { get; set; }

		[IgnoreDataMember]
        [StringLength(1024)]
		[FieldDescription("User_PathToProfilePicture_Description")]
		[PlaceHolder("User_PathToProfilePicture_PlaceHolder")]
		[Display(Name = "User_PathToProfilePicture_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[IgnorePanelChange]

		public string PathToProfilePicture { get; set; }

		[IgnoreDataMember]
		[StringLength(1024)]
		[FieldDescription("User_PathToProfilePictureThumbnail_Description")]
		[PlaceHolder("User_PathToProfilePictureThumbnail_PlaceHolder")]
		[Display(Name = "User_PathToProfilePictureThumbnail_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[IgnorePanelChange]

		public string PathToProfilePictureThumbnail { get; set; }

		/// <summary>
		/// Built from the two names with one space between them. C# concatenation turns a null part
		/// into an empty string, so FirstName "Ann" with LastName null gives "Ann ". Name below
		/// builds the identical string.
		/// </summary>
		[Ignore]
		[IgnorePanelChange]

		public string DisplayName
		{
			get { return FirstName + " " + LastName; }
		}

		[Ignore]
		[NotMapped]
		[IgnorePanelChange]

		public string Name
		{
			get { return FirstName + " " + LastName; }
		}

		[DataMember]
		[DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
		[FieldDescription("User_StartedOn_Description")]
		[PlaceHolder("User_StartedOn_PlaceHolder")]
		[Display(Name = "User_StartedOn_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public DateTime? StartedOn { get; set; }

		/// <summary>
		/// Both dates are optional, and Validate compares them only when both are set.
		/// </summary>
		[DataMember]
		[DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
		[FieldDescription("User_ExpiresOn_Description")]
		[PlaceHolder("User_ExpiresOn_PlaceHolder")]
		[Display(Name = "User_ExpiresOn_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public DateTime? ExpiresOn { get; set; }

		[DataMember]
		[FieldDescription("User_IsMaster_Description")]
		[PlaceHolder("User_IsMaster_PlaceHolder")]
		[Display(Name = "User_IsMaster_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public bool IsMaster { get; set; }

		[DataMember]
		[FieldDescription("User_IsSupervisor_Description")]
		[PlaceHolder("User_IsSupervisor_PlaceHolder")]
		[Display(Name = "User_IsSupervisor_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		public bool IsSupervisor { get; set; }

		[DataMember]
		[FieldDescription("User_IsSecurity_Description")]
		[PlaceHolder("User_IsSecurity_PlaceHolder")]
		[Display(Name = "User_IsSecurity_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]
		public bool IsSecurity { get; set; }

		[DataMember]
		[FieldDescription("User_FirstCardInEnabled_Description")]
		[PlaceHolder("User_FirstCardInEnabled_PlaceHolder")]
		[Display(Name = "User_FirstCardInEnabled_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public bool FirstCardInEnabled { get; set; }

		[DataMember]
		[FieldDescription("User_HandicapOpener_Description")]
		[PlaceHolder("User_HandicapOpener_PlaceHolder")]
		[Display(Name = "User_HandicapOpener_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public bool HandicapOpener { get; set; }

		[DataMember]
		[DefaultValue(false)]
		[FieldDescription("User_CanTripleSwipe_Description")]
		[PlaceHolder("User_CanTripleSwipe_PlaceHolder")]
		[Display(Name = "User_CanTripleSwipe_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public bool CanTripleSwipe { get; set; }

		[DataMember]
		[DefaultValue(false)]
		[FieldDescription("User_CanDisengageEmergencyAlarm_Description")]
		[PlaceHolder("User_CanDisengageEmergencyAlarm_PlaceHolder")]
		[Display(Name = "User_CanDisengageEmergencyAlarm_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public bool CanDisengageEmergencyAlarm { get; set; }

		/// <summary>
		/// Navigation for SecurityLevelId, whose ForeignKey attribute names this property.
		/// </summary>
		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual SecurityLevel SecurityLevel { get; set; }

		[ForeignKey("SecurityLevel")]
		[DataMember]
		[Bindable(false)]
		[Required]
		[FieldDescription("User_SecurityLevelId_Description")]
		[PlaceHolder("User_SecurityLevelId_PlaceHolder")]
		[Display(Name = "User_SecurityLevelId_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding]

		public int SecurityLevelId { get; set; }

		[DataMember]
		[Bindable(false)]
		public DateTime? DeletedOn { get; set; }

		/// <summary>
		/// Derived only from DeletedOn, so any value there, past or future, reads as deleted. It is
		/// neither stored nor serialized.
		/// </summary>
		[NotMapped]
		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public bool Deleted
		{
			get
			{
				if (!DeletedOn.HasValue)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Row version that Entity Framework uses for optimistic concurrency. An update or delete
		/// carrying a stale value matches no row and raises a concurrency exception instead of
		/// overwriting a newer save.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp { get; set; }

		/// <summary>
		/// The three image strings are excluded from both mappings but are data members, so they
		/// travel only in serialized form and are never written to the database.
		/// </summary>
		[Ignore]
		[NotMapped]
		[DataMember]
		[IgnorePanelChange]

		public string CardHolderImage { get; set; }

		[Ignore]
		[NotMapped]
		[DataMember]
		[IgnorePanelChange]

		public string AccessoryImage1 { get; set; }

		[DataMember]
		[SupportsModelBinding]
		public bool Disabled { get; set; }

		[Ignore]
		[NotMapped]
		[DataMember]
		[IgnorePanelChange]

		public string AccessoryImage2 { get; set; }

		[DataMember]
		[IgnorePanelChange]
		[SupportsModelBinding]
		public ObjectSource UserSource { get; set; }

		[DataMember]
		[IgnorePanelChange]
		public Guid? LDAPId { get; set; }

		[DataMember]
		[IgnorePanelChange]
		public DateTime? LastSync { get; set; }

		[DataMember]
		[IgnorePanelChange]
		public string LDAPPath { get; set; }

		[DataMember]
		[IgnorePanelChange]
		[SupportsModelBinding]
		public string AlternateId1 { get; set; }

		[DataMember]
		[IgnorePanelChange]
		[SupportsModelBinding]
		public string AlternateId2 { get; set; }

		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual Customer Customer { get; set; }


		[Required]
		[DisplayName("Customer")]
		[ForeignKey("Customer")]
		[DataMember]
		[Bindable(false)]
		public int CustomerId { get; set; }

		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
        public virtual ICollection<Card> Cards { get; set; }

		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual ICollection<AccessPrivilegeGroup> AccessPrivillegeGroups { get; set; }

		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual ICollection<UserDescriptionFieldValue> CustomFieldValues { get; set; }

		[IgnoreDataMember]
		[Ignore]
		public virtual ICollection<Partition> Partitions { get; set; }

        /// <summary>
        /// Fills the four collections with empty lists so callers can add cards, groups, partitions
        /// or field values straight away without a null check. Both constructors also start
        /// UserSource as Local.
        /// </summary>
        public User(int customerId, string firstName, string lastName)
        {
            UserSource = ObjectSource.Local;
            FirstName = firstName;
            LastName = lastName;
            CustomerId = customerId;
            Cards = new List<Card>();
            AccessPrivillegeGroups = new List<AccessPrivilegeGroup>();
			Partitions = new List<Partition>();
            CustomFieldValues = new List<UserDescriptionFieldValue>();
        }

        /// <summary>
        /// Same defaults, but FirstName and LastName stay null, so saving without setting them
        /// fails their Required checks.
        /// </summary>
        internal User()
        {
            UserSource = ObjectSource.Local;
            Cards = new List<Card>();
            AccessPrivillegeGroups = new List<AccessPrivilegeGroup>();
			Partitions = new List<Partition>();
            CustomFieldValues = new List<UserDescriptionFieldValue>();
        }

        /// <summary>
        /// A start strictly after the expiry yields one error attached to ExpiresOn, and a missing
        /// date yields none. For example, a start one day after the expiry fails, while a start
        /// equal to the expiry passes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            if(StartedOn != null)
                if (ExpiresOn != null)
                    if (StartedOn.Value > ExpiresOn.Value)
                        results.Add(new ValidationResult("Expiry Date Cannot Be Before Start Date", new[] { "ExpiresOn" }));
            return results;
        }

        public IEnumerable<int> GetPartitionIds(MainDatabaseContext dbContext)
        {
            var ids = new List<int>();
            // Reads every tracked entry that is not Detached and keeps those whose entity is a
            // User; relationship entries carry no entity and drop out here. It then flattens the
            // Partitions of each such user, not only this one, so unsaved partition links are
            // counted.
            ids.AddRange(((IObjectContextAdapter)dbContext).ObjectContext.ObjectStateManager.GetObjectStateEntries(System.Data.Entity.EntityState.Unchanged | System.Data.Entity.EntityState.Added | System.Data.Entity.EntityState.Deleted | System.Data.Entity.EntityState.Modified).Select(entry => entry.Entity).OfType<User>().SelectMany(a => a.Partitions).Select(a => a.Id));

            // Stored side: partitions linked to the row with this Id, run at once by ToList. It
            // matches nothing when no saved user has that Id.
            ids.AddRange(dbContext.Users.Where(a => a.Id == Id).SelectMany(a => a.Partitions).Select(a => a.Id).ToList());
            // Distinct collapses ids found by both sources, so a partition linked both in memory
            // and in the database appears once.
            return ids.Distinct();
        }
	}
}
