/*
 * Defines the partition entity. A partition belongs to a customer and is soft-deleted through a
 * timestamp. Its scalar settings are serialized and stored, and its many collections hold the
 * door, user, input, output and holiday schedules tied to it. Both constructors create empty lists
 * for the collections, including every one SetupConfigurationOptions adds to, and turn auto-update
 * on with a 15-minute interval. SetupConfigurationOptions then seeds the instance in place with
 * placeholder user time zones, two holidays, holiday user groups and their time zones, door
 * holiday groups and four weekly door time zones. How many user time zones and holiday groups it
 * creates comes from MaxTimeZones and MaxHolidayGroups, so set those before calling it; it returns
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;

namespace ProtectorNet.Db
{
    /// <summary>
    /// With DataContract, only members carrying DataMember are serialized: Id, Name, Description,
    /// CustomerId, EnableAutoUpdate, AutoUpdateTimer, MaxTimeZones, MaxHolidayGroups and
    /// PendingChanges. Customer, Deleted, DeletedOn and every collection stay out of the contract,
    /// so a deserialized partition carries its settings but none of its related schedules.
    /// </summary>
    [DataContract]
    public class Partition : IBelongToACustomer, IActor, ISoftDeletable, IAffectPanelChanges
    {
        // This variable will contain the max number of timezones allowed in the panel
        // by default 255
        private int maxTimeZones = 255;

        // This variable will contain the max number of holiday groups allowed in the panel
        // by default 50
        private int maxHolidayGroups = 50;

        /// <summary>
        /// The default constructor of the Partition, initializes the context's data members
        /// </summary>
        public Partition()
        {
            // Set up the default data members for the class
            HolidayUserGroupTimeZones = new List<HolidayUserGroupTimeZone>();
            // Each list created here starts empty. SetupConfigurationOptions calls Add or AddRange
            // on UserTimeZones, UserHolidayGroups, HolidayUserGroupTimeZones, DoorTimeZones,
            // DoorHolidayGroups, HolidayDoorGroupTimeZones and Holidays, so those must be non-null
            // before it runs.
            UserTimeZones = new List<UserTimeZone>();
            UserHolidayGroups = new List<HolidayUserGroup>();
            DoorTimeZones = new List<DoorTimeZone>();
            DoorHolidayGroups = new List<HolidayDoorGroup>();
            // Holidays must exist here because seeding adds Christmas and New Years to it and
            // keeps references to both for the later assignments.
            Holidays = new List<Holiday>();
            HolidayDoorGroupTimeZones = new List<HolidayDoorGroupTimeZone>();
            AccessGroups = new List<AccessPrivilegeGroup>();
            DoorOneTimeRunTimeZones = new List<DoorOneTimeRunTimeZone>();
            FloorOneTimeRunTimeZones = new List<FloorOneTimeRunTimeZone>();
            Users = new List<User>();

            // Set up the input/output filtercards
            HolidayInputTimeZones = new List<HolidayInputGroupTimeZone>();
            // The input and output schedule lists are set up alongside the door and user ones.
            // SetupConfigurationOptions adds nothing to them, so they stay empty on a seeded
            // partition.
            HolidayOutputTimeZones = new List<HolidayOutputGroupTimeZone>();
            InputTimeZones = new List<InputTimeZone>();
            OutputTimeZones = new List<OutputTimeZone>();

            // Set up io holiday groups
            DeviceHolidayGroups = new List<HolidayIOGroup>();
            // ActionPlans also starts empty and is not seeded.
            ActionPlans = new List<ActionPlan>();

            //set up autoupdate
            AutoUpdateTimer = 15;
            // DefaultValue(true) and DefaultValue(15) on the properties are only metadata and
            // assign nothing. These two assignments are what give a new partition auto-update on
            // with a 15-minute interval, inside the Range(5, 1440) limit, where 1440 minutes is
            // one day.
            EnableAutoUpdate = true;
        }

        /// <summary>
        /// The secondary constructor, allows for the name/description to be populated
        /// </summary>
        /// <param name="name">The name to initialize the Partition with</param>
        /// <param name="description">The description to initialize the Partition with</param>
        public Partition(string name, string description = null)
        {
            // Set the name and description of the Partition
            this.Name = name;
            // A null description passes validation because Description has no Required attribute.
            // Name is Required, so a null or empty name fails validation by default.
            this.Description = description;

            // Set up the default data members for the class
            HolidayUserGroupTimeZones = new List<HolidayUserGroupTimeZone>();
            // This body repeats the default constructor's list setup step for step. A collection
            // initialized in one constructor should be initialized in the other too; otherwise
            // partitions built with a name get a null list where default-built ones get an empty
            // one.
            UserTimeZones = new List<UserTimeZone>();
            UserHolidayGroups = new List<HolidayUserGroup>();
            DoorTimeZones = new List<DoorTimeZone>();
            DoorHolidayGroups = new List<HolidayDoorGroup>();
            Holidays = new List<Holiday>();
            HolidayDoorGroupTimeZones = new List<HolidayDoorGroupTimeZone>();
            AccessGroups = new List<AccessPrivilegeGroup>();
            DoorOneTimeRunTimeZones = new List<DoorOneTimeRunTimeZone>();
            FloorOneTimeRunTimeZones = new List<FloorOneTimeRunTimeZone>();
            Users = new List<User>();

            // Set up the input/output filtercards
            HolidayInputTimeZones = new List<HolidayInputGroupTimeZone>();
            HolidayOutputTimeZones = new List<HolidayOutputGroupTimeZone>();
            InputTimeZones = new List<InputTimeZone>();
            OutputTimeZones = new List<OutputTimeZone>();

            // Set up io holiday groups
            DeviceHolidayGroups = new List<HolidayIOGroup>();
            ActionPlans = new List<ActionPlan>();

            //set up autoupdate
            AutoUpdateTimer = 15;
            // Same auto-update defaults as the parameterless constructor: on, every 15 minutes.
            EnableAutoUpdate = true;
        }
        #region Change Tracker
        /// <summary>
        /// Sets the affects changes method of the partition
        /// </summary>
        [ServiceStack.DataAnnotations.Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges
        {
            // Returns Aggregate for every partition regardless of its state. The property is
            // read-only, and the Ignore, IgnoreDataMember and NotMapped attributes keep it from
            // being stored by either data layer or serialized.
            get
            {
                return PanelChangeAffectsMethod.Aggregate;
            }
        }
        #endregion

        /// <summary>
        /// The Id of the object as represented in the database
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The name of the Partition
        /// </summary>
        [Required]
        [StringLength(60)]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [PanelChangeTracker.IgnorePanelChange]
        [ModelBinder.SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// The description of the Partition
        /// </summary>
        [StringLength(255)]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [PanelChangeTracker.IgnorePanelChange]
        [ModelBinder.SupportsModelBinding]
        public string Description { get; set; }

        /// <summary>
        /// The CustomerId that this Partition belongs to
        /// </summary>
        [Bindable(false)]
        [Required]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// The customer where this partition belongs to
        /// </summary>
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Whether or not the partition is marked as deleted or not
        /// </summary>
        [IgnoreDataMember]
        [NotMapped]
        [Bindable(false)]
        public bool Deleted
        {
            // Computed on every read from DeletedOn: false while DeletedOn is null, true as soon
            // as it holds any timestamp. NotMapped keeps it out of the table, so setting or
            // clearing DeletedOn is the only way to change this value.
            get
            {
                if (!DeletedOn.HasValue)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The DateTime of when the partition was logically deleted
        /// </summary>
        [IgnoreDataMember]
        [Bindable(false)]
        public DateTime? DeletedOn
        {
            // DeletedOn has no NotMapped attribute, so it is persisted, but IgnoreDataMember keeps
            // it out of serialized payloads. A null value means the partition is live.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether or not AutoUpdate is enabled or not
        /// </summary>
        [Required]
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [DefaultValue(true)]
        public bool EnableAutoUpdate { get; set; }

        /// <summary>
        /// Gets or sets the specified auto update time in minutes
        /// </summary>
        [Required]
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        [DefaultValue(15)]
        [Range(5, 1440)]
        [UnitType(UnitTypes.Minutes, 1, 1)]
        public int AutoUpdateTimer { get; set; }

        #region  Placeholders for Administrator Permissions collection
        /// <summary>
        /// Private, so callers cannot see it and it is not part of the data contract.
        /// PartitionPrivileges below exposes a public collection of the same element type.
        /// </summary>
        private ICollection<AdministratorPartitionPrivilege> AdministratorPrivileges { get; set; }
        #endregion

        #region  Placeholders for Holiday User Group Time Zones collection
        /// <summary>
        /// Like the other virtual collections below, this one can be overridden by a proxying data
        /// layer, and IgnoreDataMember keeps it out of serialization. Seeding adds MaxHolidayGroups
        /// entries here, 50 by default, each created with DeletedOn set and a single all-day
        /// NotAllowed span.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayUserGroupTimeZone> HolidayUserGroupTimeZones { get; set; }
        #endregion

        #region  Placeholders for User Time Zone Defintions
        /// <summary>
        /// Seeding fills this with one placeholder per MaxTimeZones slot, 255 by default, with
        /// CustomerIdentifier running from 0 to MaxTimeZones − 1. Only identifiers 0, 1 and 2 are
        /// activated.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<UserTimeZone> UserTimeZones { get; set; }
        #endregion

        #region  Placeholders for Holiday User Group Assignment collection
        /// <summary>
        /// After seeding this holds MaxHolidayGroups groups. The first two in list order are
        /// activated as "No Holidays" and the standard holiday group.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayUserGroup> UserHolidayGroups { get; set; }
        #endregion

        #region  Placeholders for the Device Input Time Zones
        /// <summary>
        /// The input and output time zones, and their holiday variants below, are initialized empty
        /// by both constructors and left empty by SetupConfigurationOptions.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<InputTimeZone> InputTimeZones { get; set; }
        #endregion

        #region  Placeholders for the Device Output Time Zones
        [IgnoreDataMember]
        public virtual ICollection<OutputTimeZone> OutputTimeZones { get; set; }
        #endregion

        #region  Placeholders for HolidayInput groups collection
        /// <summary>
        /// Holiday groups for devices, initialized empty by both constructors and not seeded.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayIOGroup> DeviceHolidayGroups { get; set; }
        #endregion

        #region  Placeholders for the Holiday Input Time Zone Defintions
        /// <summary>
        /// Holiday input schedules, started empty by both constructors and not seeded.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayInputGroupTimeZone> HolidayInputTimeZones { get; set; }
        #endregion

        #region  Placeholders for the Holiday Output Time Zone Defintions
        /// <summary>
        /// Holiday output schedules, handled the same way as the input ones.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayOutputGroupTimeZone> HolidayOutputTimeZones { get; set; }
        #endregion

        #region  Placeholders for Door Time Zone Definitions
        /// <summary>
        /// After seeding this holds four zones in this order: Locked Down, Always Unlocked, Always
        /// Card Access, Card Access 9-5.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<DoorTimeZone> DoorTimeZones { get; set; }
        #endregion

        #region Placeholders for the action plan collection
        [IgnoreDataMember]
        public virtual ICollection<ActionPlan> ActionPlans { get; set; }
        #endregion

        #region  Placeholders for Holiday Settings
        /// <summary>
        /// Seeding adds two groups, No Holidays and then Standard Holidays. The holiday door
        /// assignments use the last one.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayDoorGroup> DoorHolidayGroups { get; set; }
        [IgnoreDataMember]
        public virtual ICollection<HolidayFloorGroup> FloorHolidayGroups { get; set; }
        #endregion

        #region  Placeholders for Access Group Definitions
        /// <summary>
        /// Access groups start empty and are not seeded.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<AccessPrivilegeGroup> AccessGroups { get; set; }
        #endregion

        #region  Placeholders for Holiday Definitions
        /// <summary>
        /// Seeding adds Christmas and New Years. Each gets one holiday user assignment and one
        /// holiday door assignment.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<Holiday> Holidays { get; set; }
        #endregion

        #region  Placeholders for Holiday Door Group Time Zones collection
        /// <summary>
        /// Seeding adds only the Closed During Holiday zone here.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<HolidayDoorGroupTimeZone> HolidayDoorGroupTimeZones { get; set; }
        #endregion

        #region  Placeholders for Holiday Floor Group Time Zones collection
        [IgnoreDataMember]
        public virtual ICollection<HolidayFloorGroupTimeZone> HolidayFloorGroupTimeZones { get; set; }
        #endregion

        #region  Placeholders for Door One Time Run Time Zones collection
        /// <summary>
        /// One-time-run door zones start empty and are not seeded. The floor one-time-run list
        /// below is treated the same way.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<DoorOneTimeRunTimeZone> DoorOneTimeRunTimeZones { get; set; }
        #endregion

        #region  Placeholders for Floor Time Zone Definitions
        [IgnoreDataMember]
        public virtual ICollection<FloorTimeZone> FloorTimeZones { get; set; }
        #endregion

        #region  Placeholders for Floor One Time Run Time Zones collection
        [IgnoreDataMember]
        public virtual ICollection<FloorOneTimeRunTimeZone> FloorOneTimeRunTimeZones { get; set; }
        #endregion

        #region  Placeholders for User collection
        /// <summary>
        /// Users starts empty and is not seeded.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<User> Users { get; set; }
        #endregion

        #region Placeholders for Sites
        /// <summary>
        /// Sites linked to this partition; SetupConfigurationOptions adds none.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<Site> Sites { get; set; }
        #endregion

        #region Placeholders for Camera Integrator
        [IgnoreDataMember]
        public virtual ICollection<CameraIntegrator> CameraIntegrators { get; set; }
        #endregion
        #region  Placeholders for collections
        /// <summary>
        /// Unlike the collections above, PartitionPrivileges and Maps are not virtual, so a proxy
        /// cannot override them for lazy loading.
        /// </summary>
        [IgnoreDataMember]
        public ICollection<AdministratorPartitionPrivilege> PartitionPrivileges { get; set; }

        [IgnoreDataMember]
        public ICollection<Map> Maps { get; set; }
        #endregion

        #region IActor implementation
        /// <summary>
        /// Gets or sets the available maximum number of timezones the partition will make available to be configured in any entity.
        /// </summary>
        [DataMember]
        [Required]
        public int MaxTimeZones
        {
            // Backed by maxTimeZones, which starts at 255. SetupConfigurationOptions creates
            // exactly this many placeholder user time zones, so set it before calling that method.
            // No bounds are checked here. With a value below 3 there are too few zones for the
            // three activations, and First throws InvalidOperationException at the first lookup
            // that finds no element.
            get
            {
                return this.maxTimeZones;
            }
            set
            {
                // Stored unchanged. Zero or a negative value is accepted here; it makes the
                // seeding loop create no zones, and the No Access lookup then throws.
                this.maxTimeZones = value;
            }
        }

        /// <summary>
        /// Gets or sets the available maximum number of holiday groups the partition will make available to be configured in any entity.
        /// </summary>
        [Required]
        [DefaultValue(50)]
        [DataMember]
        public int MaxHolidayGroups
        {
            // Backed by maxHolidayGroups, which starts at 50 to match the DefaultValue(50)
            // metadata. It sets how many holiday user groups and holiday user group time zones are
            // seeded; 50 gives 50 of each. Below 2, the lookups for the second group and the
            // second time zone find no element and throw.
            get
            {
                return this.maxHolidayGroups;
            }
            set
            {
                this.maxHolidayGroups = value;
            }
        }
        #endregion

        /// <summary>
        /// Sets up the configuration controller options
        /// </summary>
        /// <returns>Partition</returns>
        public Partition SetupConfigurationOptions()
        {
            #region Setup Time Zones - pre defined
            /// Setup the configurable time zones
            for (int i = 0; i < this.MaxTimeZones; i++)
            {
                // Set up the Access Time Zones
                this.UserTimeZones.Add(new UserTimeZone("Unused TZ" + i)
                {
                    Partition = this,
                    CustomerIdentifier = i,
                    Description = "Default Entry",
                    DeletedOn = DateTime.UtcNow
                });
            }

            // Chooses the zone that becomes No Access. Ordering by CustomerIdentifier and taking
            // the first with DeletedOn set gives identifier 0 on a fresh partition, because every
            // placeholder was just created with DeletedOn. The TimeSpans list of the result that
            // Activate returns receives seven spans, one per weekday, each 00:00 to 23:59 and
            // NotAllowed.
            this.UserTimeZones
                .OrderBy(a => a.CustomerIdentifier)
                .First(a => a.DeletedOn.HasValue)
                .Activate("No Access", "No Access")
                .TimeSpans.AddRange(new UserTimeSpan[]
                {
                    // No access weekdays
                    new UserTimeSpan(DayOfWeek.Sunday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Monday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Tuesday,   new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Thursday,  new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Friday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Saturday,  new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                });
            // Skip(1) drops identifier 0 before the search. On a fresh partition this selects
            // identifier 1 whether or not Activate above cleared DeletedOn on zone 0. Zone 1
            // becomes Always Access with seven all-day Allowed spans.
            this.UserTimeZones
                .OrderBy(a => a.CustomerIdentifier)
                .Skip(1)
                .First(a => a.DeletedOn.HasValue)
                .Activate("Always Access", "Always Access")
                .TimeSpans.AddRange(new UserTimeSpan[]
                {
                    // Default to allowing every day
                    new UserTimeSpan(DayOfWeek.Sunday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Monday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Tuesday,   new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Wednesday, new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Thursday,  new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Friday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Saturday,  new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.Allowed),
                });
            // Skip(2) likewise selects identifier 2, which becomes the 9-to-5 zone. It has three
            // spans per weekday, 21 in all: 00:00–08:59 NotAllowed, 09:00–16:59 Allowed and
            // 17:00–23:59 NotAllowed. All user spans share one fixed date and differ only in
            // DayOfWeek and time of day. With the default 255 slots, identifiers 3 to 254 stay as
            // created.
            this.UserTimeZones
                .OrderBy(a => a.CustomerIdentifier)
                .Skip(2)
                .First(a => a.DeletedOn.HasValue)
                .Activate("Access 9AM to 5PM", "Grants Users Access 9-5 All Week")
                .TimeSpans.AddRange(new UserTimeSpan[]
                {
                    // Default to allowing every day from 9 am till 5 pm
                    // sunday
                    new UserTimeSpan(DayOfWeek.Sunday,    new DateTime(2012, 1, 1, 0, 0, 0),  new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Sunday,    new DateTime(2012, 1, 1, 9, 0, 0),  new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Sunday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),

                    // monday
                    new UserTimeSpan(DayOfWeek.Monday,    new DateTime(2012, 1, 1, 0, 0, 0),  new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Monday,    new DateTime(2012, 1, 1, 9, 0, 0),  new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Monday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    
                    // tuesday
                    new UserTimeSpan(DayOfWeek.Tuesday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Tuesday,    new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Tuesday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),

                    // wednesday
                    new UserTimeSpan(DayOfWeek.Wednesday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Wednesday,    new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Wednesday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                    
                    // thursday
                    new UserTimeSpan(DayOfWeek.Thursday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Thursday,    new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Thursday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),

                    // friday
                    new UserTimeSpan(DayOfWeek.Friday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Friday,    new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Friday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),

                    // saturday
                    new UserTimeSpan(DayOfWeek.Saturday,    new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 08, 59, 0), UserTimeZoneMode.NotAllowed),
                    new UserTimeSpan(DayOfWeek.Saturday,    new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 16, 59, 0), UserTimeZoneMode.Allowed),
                    new UserTimeSpan(DayOfWeek.Saturday,    new DateTime(2012, 1, 1, 17, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed),
                });
            #endregion

            #region Setup Holidays
            // Christmas is built on the fixed date 25 December 2000 and differs from New Years
            // only in name, date and the last argument (0 here, 1 below). Partition is set
            // directly so the new object points back to this instance.
            var christmasHoliday = new Holiday("Christmas", new DateTime(2000, 12, 25), true, 0)
            {
                Partition = this
            };
            // The local christmasHoliday and newYearHoliday variables are reused later to attach
            // the holiday user and holiday door assignments.
            this.Holidays.Add(christmasHoliday);

            // New Years is built on 1 January 2000, set up the same way with 1 as the last
            // argument.
            var newYearHoliday = new Holiday("New Years", new DateTime(2000, 1, 1), true, 1)
            {
                Partition = this
            };
            this.Holidays.Add(newYearHoliday);
            #endregion

            #region Setup HolidayUserGroups & HolidayUserGroupTimeZones
            /// Default holiday group settings
            // Generate the default set of holiday user groups
            for (int i = 0; i < this.MaxHolidayGroups; i++)
            {
                // Creates MaxHolidayGroups groups, with i running from 0 to 49 by default, each
                // with DeletedOn set like the user time zone placeholders. The two activations
                // right after this loop take the first and second groups in list order without
                // sorting, so on a fresh partition they are the groups for i = 0 and i = 1.
                this.UserHolidayGroups.Add(new HolidayUserGroup(i, "Holiday User Group " + i, "Holiday Door Group " + i)
                {
                    Partition = this,
                    DeletedOn = DateTime.UtcNow
                });
            }

            // Activate the first holiday group as the group without holidays
            this.UserHolidayGroups.Take(1).First().Activate("No Holidays", "No Holidays - Default Group");
            // Make sure the second holiday group is enabled by default and setup the standard holidays timezone
            var standardHolidayGroup = this.UserHolidayGroups.Skip(1).Take(1).First().Activate("Standard Holidays - Default Group", "Standard Holidays");

            // Setup the holiday user group time zones
            for (int i = 0; i < this.maxHolidayGroups; i++)
            {
                // This second loop runs over the same count. It reads the maxHolidayGroups field
                // instead of the property, which returns the same value. Each zone gets
                // CustomerIdentifier i, DeletedOn set and one all-day NotAllowed span, so the
                // default 50 adds 50 zones.
                this.HolidayUserGroupTimeZones.Add(new HolidayUserGroupTimeZone("Holiday User Group Time Zone " + i, "Holiday User Group Time Zone " + i)
                {
                    Partition = this,
                    CustomerIdentifier = i,
                    DeletedOn = DateTime.UtcNow,
                    TimeSpans = new List<HolidayUserGroupTimeSpan>{
                            // Default to Deny on feast days
                            new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed)
                        }
                });
            }
            // Set up the specified Holiday timezones
            var holidayNoAccessGroupTimeZone = this.HolidayUserGroupTimeZones.OrderBy(a => a.Id).Skip(0).First().Activate("Holiday No Access", "No access allowed on holidays");
            // The zone chosen just above comes from OrderBy(Id).Skip(0). OrderBy is a stable sort,
            // so when all Ids are equal it is the zone created first. Its one default span from
            // the loop is removed, and ReplaceWith is then given a single all-day NotAllowed span.
            holidayNoAccessGroupTimeZone.TimeSpans.Remove(holidayNoAccessGroupTimeZone.TimeSpans.First());
            holidayNoAccessGroupTimeZone.TimeSpans.ReplaceWith(new HolidayUserGroupTimeSpan[]
            {
                // Default to Deny on feast days
                new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed)
            });

            // Skip(1) takes the second zone in the same stable ordering, which becomes the holiday
            // 9-to-5 zone.
            var holiday9to5GroupTimeZone = this.HolidayUserGroupTimeZones.OrderBy(a => a.Id).Skip(1).First().Activate("Holiday Access 9AM to 5PM", "Allowed access 9am to 5pm on holidays");
            // The loop's default span is removed before ReplaceWith is given three spans:
            // 00:00–08:59 NotAllowed, 09:00–17:00 Allowed and 17:01–23:59 NotAllowed. Here the
            // Allowed window runs through 17:00, while the weekly 9-to-5 zone switches at
            // 16:59/17:00.
            holiday9to5GroupTimeZone.TimeSpans.Remove(holiday9to5GroupTimeZone.TimeSpans.First());
            holiday9to5GroupTimeZone.TimeSpans.ReplaceWith(new HolidayUserGroupTimeSpan[]
            {
                // Default to allowing 9 am - 5pm on holidays setup above
                new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 0, 0, 0), new DateTime(2012, 1, 1, 8, 59, 0), UserTimeZoneMode.NotAllowed),
                new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 9, 0, 0), new DateTime(2012, 1, 1, 17, 0, 0), UserTimeZoneMode.Allowed),
                new HolidayUserGroupTimeSpan(new DateTime(2012, 1, 1, 17, 1, 0), new DateTime(2012, 1, 1, 23, 59, 0), UserTimeZoneMode.NotAllowed)
            });

            // Add Christmas and New Years to the Standard Holiday Group
            christmasHoliday.HolidayUserGroups.Add(new HolidayUserGroupAssignment(christmasHoliday, holidayNoAccessGroupTimeZone, standardHolidayGroup));
            // Both holidays link to the same pair: the Holiday No Access time zone and the
            // standard holiday group returned by Activate. On both dates that group therefore gets
            // the zone's all-day NotAllowed span.
            newYearHoliday.HolidayUserGroups.Add(new HolidayUserGroupAssignment(newYearHoliday, holidayNoAccessGroupTimeZone, standardHolidayGroup));
            #endregion

            #region Setup HolidayDoorGroups & HolidayDoorGroupTimeZones
            // Setup default door holiday groups
            this.DoorHolidayGroups.Add(new HolidayDoorGroup("No Holidays", "No Holidays - Default Group")
            {
                Partition = this
            });
            // Door holiday groups are created only as these two and without DeletedOn. Standard
            // Holidays is added second, which is why DoorHolidayGroups.Last() below selects it on
            // a fresh partition.
            this.DoorHolidayGroups.Add(new HolidayDoorGroup("Standard Holidays", "Standard Holidays - Default Group")
            {
                Partition = this
            });

            // Setup the Standard Holiday Zone
            var standardHolidayQuickReleaseTZ = new HolidayDoorGroupTimeZone("Card During Holiday", "Door is secure and accepts valid cards all day")
            {
                Partition = this
            };
            // One span, 00:00 to 23:59 on a fixed 2011 date, in Card mode. This zone is not added
            // to HolidayDoorGroupTimeZones; it is reached through the two holiday door assignments
            // below.
            standardHolidayQuickReleaseTZ.TimeSpans.AddRange(new HolidayDoorGroupTimeSpan[]
            {
                new HolidayDoorGroupTimeSpan(new DateTime(2011, 1, 1, 0, 0, 0), new DateTime(2011, 1, 1, 23, 59, 0), DoorTimeZoneMode.Card)
            });

            // No access during holiday , panel configured with mustsee or mustswipe will enforce it.
            var holidayLockdownTZ = new HolidayDoorGroupTimeZone("Closed During Holiday", "Door is in a secure state all day long")
            {
                Partition = this
            };
            // One Lockdown span ending at 23:59:59, which is a minute later than the other spans,
            // all of which stop at 23:59:00.
            holidayLockdownTZ.TimeSpans.AddRange(new HolidayDoorGroupTimeSpan[]
            {
                new HolidayDoorGroupTimeSpan(new DateTime(2011, 1, 1, 0, 0, 0), new DateTime(2011, 1, 1, 23, 59, 59), DoorTimeZoneMode.Lockdown)
            });
            // Only this lockdown zone goes into the partition's holiday door time zone list, and
            // no holiday is assigned to it here.
            this.HolidayDoorGroupTimeZones.Add(holidayLockdownTZ);

            // Set up default holidays with door groups
            christmasHoliday.HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(christmasHoliday, standardHolidayQuickReleaseTZ, this.DoorHolidayGroups.Last()));
            // Both holidays get the Card zone paired with the last element of DoorHolidayGroups.
            // After the two Add calls above, that element is Standard Holidays.
            newYearHoliday.HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(newYearHoliday, standardHolidayQuickReleaseTZ, this.DoorHolidayGroups.Last()));
            #endregion

            #region Setup Door Time Zones
            // Creates the lock down time zone, this keeps the doors locked all day, every day
            var doorLockDownTZ = new DoorTimeZone("Locked Down", "Door is always locked")
            {
                Partition = this
            };
            // The four door zones are added to DoorTimeZones before their spans are filled. The
            // list keeps the zone objects whose TimeSpans the AddRange calls below fill, and the
            // order of the Add calls fixes the list order.
            this.DoorTimeZones.Add(doorLockDownTZ);
            DoorTimeZone alwaysUnlockTZ = new DoorTimeZone("Always Unlocked", "Door is always unlocked") { Partition = this };
            DoorTimeZone alwaysCardTZ = new DoorTimeZone("Always Card Access", "Door is always Card Access") { Partition = this };
            DoorTimeZone cardAccess9to5TZ = new DoorTimeZone("Card Access 9-5", "Door is available for card access 9-5 and locked otherwise") { Partition = this };
            this.DoorTimeZones.Add(alwaysUnlockTZ);
            this.DoorTimeZones.Add(alwaysCardTZ);
            this.DoorTimeZones.Add(cardAccess9to5TZ);
            // Seven spans, Sunday to Saturday, each 00:00 to 23:59 in Lockdown mode.
            doorLockDownTZ.TimeSpans.AddRange(new DoorTimeSpan[]{
                    // sunday
                    new DoorTimeSpan(){
                        // Door spans are set through properties rather than a constructor. Every
                        // span uses the same fixed 2012 date, so only the time of day and
                        // DayOfWeek tell them apart.
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    
                    // monday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // tuesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // wednesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // thursday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // friday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // saturday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
            });

            // Creates the day unlock all time zone
            alwaysUnlockTZ.TimeSpans.AddRange(new DoorTimeSpan[]{
                    // sunday
                    new DoorTimeSpan(){
                        // Same seven-day, all-day layout as Locked Down, but in Unlock mode.
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },
                    
                    // monday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },

                    // tuesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },

                    // wednesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },

                    // thursday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },

                    // friday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },

                    // saturday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Unlock
                    },
            });

            // Creates the all day card access time zone
            alwaysCardTZ.TimeSpans.AddRange(new DoorTimeSpan[]{
                    // sunday
                    new DoorTimeSpan(){
                        // The same layout again, this time in Card mode for every day.
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    
                    // monday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },

                    // tuesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },

                    // wednesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },

                    // thursday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },

                    // friday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },

                    // saturday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
            });

            // Creates the day card access 9 - 5 time zone
            cardAccess9to5TZ.TimeSpans.AddRange(new DoorTimeSpan[]{
                    // sunday
                    new DoorTimeSpan(){
                        // Three spans per day, 21 in all: 00:00–08:59 Lockdown, 09:00–16:59 Card
                        // and 17:00–23:59 Lockdown. These boundaries match the weekly user 9-to-5
                        // zone, not the holiday 9-to-5 zone.
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Sunday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    
                    // monday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Monday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // tuesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Tuesday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // wednesday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Wednesday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // thursday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Thursday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // friday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Friday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },

                    // saturday
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2012, 1, 1, 0, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 8, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2012, 1, 1, 9, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 16, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Card
                    },
                    new DoorTimeSpan(){
                        DayOfWeek = DayOfWeek.Saturday,
                        StartTime = new DateTime(2012, 1, 1, 17, 0, 0),
                        StopTime = new DateTime(2012, 1, 1, 23, 59, 0),
                        TimeSpanState = DoorTimeZoneMode.Lockdown
                    },
            });
            #endregion

            // Returns the same instance so calls can be chained. Nothing is cleared first, so a
            // second call appends another full set of zones, holidays and groups to the existing
            // collections.
            return this;
        }

        /// <summary>
        /// DefaultValue(false) is only metadata, and a bool starts false anyway, so a new partition
        /// has no pending changes until something sets this. It is a DataMember, so it is
        /// serialized with the other settings.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        public  bool PendingChanges { get; set; }
    }
}
