/*
 * Entity Framework 6 context for the main database. It exposes one set per stored entity and
 * configures their keys and relationships in OnModelCreating. It also sets the SQL command timeout
 * and runs the panel change tracker before every save made through the overridden SaveChanges
 * methods. Each constructor first chooses the connection, then the tenant configuration (the
 * named-connection constructor leaves Tenant unset), and then calls LoadConfigurationSettings
 * last, because that method needs the base context already built. Because tracking runs before the
 * base save, the tracker still sees the added, modified and deleted entries that the base save
 * would otherwise accept and reset to Unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.PanelChangeTracker;
using System.Configuration;

namespace ProtectorNet.Db
{
    public class MainDatabaseContext : DbContext
    {
        /// <summary>
        /// Fallback command timeout, in seconds, used when no explicit timeout is passed and the
        /// DbCommandTimeout app setting is missing or does not parse as an integer.
        /// </summary>
        private const int COMMAND_TIMEOUT_DEFAULT = 180; 

        /// <summary>
        /// Tenant configuration this context was built for. The parameterless and ITenantConfig
        /// constructors set it; the connection-name constructor does not, so it stays null there
        /// unless a caller assigns it.
        /// </summary>
        public ITenantConfig Tenant { get; set; }
        
        public virtual DbSet<LDAPCredentialConfigurationItem> LDAPCredentialConfigurationItems { get; set; }

        public virtual DbSet<AdministratorMonitoringTemplate> MonitoringTemplates { get; set; }

        public virtual DbSet<AccessPrivilegeGroup> AccessPrivilegeGroups { get; set; }
        public virtual DbSet<AdministrativeLogEntry> AdministrativeLog { get; set; }
        public virtual DbSet<AdministratorPartitionPrivilege> AdministratorPartitionPrivileges { get; set; }
        public virtual DbSet<Administrator> Administrators { get; set; }
        public virtual DbSet<APGReaderAssignment> APGReaderAssignments { get; set; }
        public virtual DbSet<APGFloorAssignment> APGFloorAssignments { get; set; }
        public virtual DbSet<AvailablePermission> AvailablePermissions { get; set; }
        
        public virtual DbSet<Card> Cards { get; set; }

        public virtual DbSet<Credential> Credentials { get; set; }
        public virtual DbSet<Customer> Customers { get; set; }
        
        public virtual DbSet<DefaultNotificationSetting> DefaultNotificationSettings { get; set; }
        /// <summary>
        /// Base set for the door hierarchy. Adds, removes and attaches of any door type go through
        /// this set, because Doors and UnmanagedDoors below are read-only queries.
        /// </summary>
        public virtual DbSet<DoorBase> AllDoors { get; set; }
        public virtual DbSet<ReportTemplateSettings> ReportTemplateSettings { get; set; }
        /// <summary>
        /// Filters AllDoors down to Door instances at query time. Being an IQueryable rather than a
        /// DbSet, it has no Add, Remove or Find, so new Door entities must be added via AllDoors.
        /// </summary>
        public virtual IQueryable<Door> Doors { get { return AllDoors.OfType<Door>(); } }
        /// <summary>
        /// Same filter for UnmanagedDoor rows; it is composed into the SQL, so further LINQ
        /// operators on it still run in the database.
        /// </summary>
        public virtual IQueryable<UnmanagedDoor> UnmanagedDoors { get { return AllDoors.OfType<UnmanagedDoor>(); } }
        public virtual DbSet<Elevator> Elevators { get; set; }
        public virtual DbSet<Floor> Floors { get; set; }

        public virtual DbSet<HardwarePanel> Panels { get; set; }
        public virtual DbSet<Area> Areas { get; set; }

        public virtual DbSet<CameraIntegrator> CameraIntegrators { get; set; }
        public virtual DbSet<Camera> Cameras { get; set; }
        public virtual DbSet<CameraAssociation> CameraAssociations { get; set; }
        public virtual DbSet<DoorTimeSpan> DoorTimeSpans { get; set; }
        public virtual DbSet<DoorTimeZone> DoorTimeZones { get; set; }
        public virtual DbSet<FloorTimeSpan> FloorTimeSpans { get; set; }
        public virtual DbSet<FloorTimeZone> FloorTimeZones { get; set; }
        public virtual DbSet<InputTimeSpan> InputTimeSpans { get; set; }
        public virtual DbSet<InputTimeZone> InputTimeZones { get; set; }
        public virtual DbSet<OutputTimeSpan> OutputTimeSpans { get; set; }
        public virtual DbSet<OutputTimeZone> OutputTimeZones { get; set; }

        public virtual DbSet<EmailConfiguration> EmailConfiguration { get; set; }
        public virtual DbSet<Holiday> Holidays { get; set; }
        public virtual DbSet<HolidayFloorGroup> HolidayFloorGroups { get; set; }
        public virtual DbSet<HolidayFloorGroupAssignment> HolidayFloorGroupAssignments { get; set; }
        public virtual DbSet<HolidayFloorGroupTimeSpan> HolidayFloorGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayFloorGroupTimeZone> HolidayFloorGroupTimeZones { get; set; }
        public virtual DbSet<HolidayDoorGroup> HolidayDoorGroups { get; set; }
        public virtual DbSet<HolidayDoorGroupAssignment> HolidayDoorGroupAssignments { get; set; }
        public virtual DbSet<HolidayDoorGroupTimeSpan> HolidayDoorGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayDoorGroupTimeZone> HolidayDoorGroupTimeZones { get; set; }
        public virtual DbSet<HolidayIOGroupAssignment> HolidayIOGroupAssignments { get; set; }
        public virtual DbSet<HolidayInputGroupTimeSpan> HolidayInputGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayInputGroupTimeZone> HolidayInputGroupTimeZones { get; set; }
        public virtual DbSet<HolidayIOGroup> HolidayDeviceGroups { get; set; }
        public virtual DbSet<HolidayOutputGroupTimeSpan> HolidayOutputGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayOutputGroupTimeZone> HolidayOutputGroupTimeZones { get; set; }
        public virtual DbSet<HolidayUserGroup> HolidayUserGroups { get; set; }
        public virtual DbSet<HolidayUserGroupAssignment> HolidayUserGroupAssignments { get; set; }
        public virtual DbSet<HolidayUserGroupTimeSpan> HolidayUserGroupTimeSpans { get; set; }
        public virtual DbSet<HolidayUserGroupTimeZone> HolidayUserGroupTimeZones { get; set; }
        public virtual DbSet<PanelInputConfiguration> InputConfigurationItems { get; set; }
        public virtual DbSet<ODMInputConfiguration> ODMInputConfigurationItems { get; set; }
        public virtual DbSet<IOInputConfiguration> IOInputConfigurationItems { get; set; }
        public virtual DbSet<DBNotification> Notifications { get; set; }
        public virtual DbSet<NotificationSetting> NotificationSettings { get; set; }
        public virtual DbSet<DoorOneTimeRunTimeZone> DoorOneTimeRunTimeZones { get; set; }
        public virtual DbSet<FloorOneTimeRunTimeZone> FloorOneTimeRunTimeZones { get; set; }
        public virtual DbSet<PanelModel> PanelModels { get; set; }
        public virtual DbSet<Partition> Partitions { get; set; }
        public virtual DbSet<PasswordResetRequest> PasswordResetRequests { get; set; }
        public virtual DbSet<Reader> Readers { get; set; }
        public virtual DbSet<PanelRelayConfiguration> RelayConfigurationItems { get; set; }
        public virtual DbSet<IORelayConfiguration> IORelayConfigurationItems { get; set; }
        public virtual DbSet<ODMRelayConfiguration> ODMRelayConfigurationItems { get; set; }
        public virtual DbSet<SecurityLevel> SecurityLevels { get; set; }
        public virtual DbSet<Site> Sites { get; set; }
        public virtual DbSet<UserDescriptionField> UserDescriptionFields { get; set; }
        public virtual DbSet<UserDescriptionFieldValue> UserDescriptionFieldValues { get; set; }
        public virtual DbSet<UserDescriptionFieldOption> UserDescriptionFieldOptions { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserTimeSpan> UserTimeSpans { get; set; }
        public virtual DbSet<UserTimeZone> UserTimeZones { get; set; }
        public virtual DbSet<UserTemplate> UserTemplates { get; set; }
        public virtual DbSet<LDAPConflict> LDAPConflicts { get; set; }
        public virtual DbSet<APBUserPosition> APBUserPosition { get; set; }

        public virtual DbSet<ActionPlan> ActionPlans { get; set; }
        public virtual DbSet<ActionPlanTrigger> ActionPlanTriggers { get; set; }

        public virtual DbSet<Map> Maps { get; set; }
        public virtual DbSet<MapObject> MapObjects { get; set; }        

        /// <summary>
        /// Field initializer, so it is evaluated for every new context instance before any
        /// constructor body runs.
        /// </summary>
        private IPanelChangeTracker panelChangeTracker = IOC.R<IPanelChangeTracker>(false);

        /// <summary>
        /// Uses the connection string entry named MainDatabaseContext from the application config.
        /// If that entry is missing, the ConnectionStrings indexer returns null and the next lines
        /// throw a NullReferenceException.
        /// </summary>
        public MainDatabaseContext() : base("MainDatabaseContext")
        {
            // Builds a tenant configuration around the same connection string, so code reading
            // Tenant sees the connection this context actually opened.
            var multi = new MultiTenantConfigurationItem();
            multi.ConnectionString = ConfigurationManager.ConnectionStrings["MainDatabaseContext"].ConnectionString;
            this.Tenant = multi.AsTenantConfig();
            // -1 defers the timeout choice to the DbCommandTimeout app setting or the 180-second
            // default.
            LoadConfigurationSettings(-1);
        }


        /// <summary>
        /// Connects through a config name or a connection string. A timeout other than -1 is
        /// applied as-is, in seconds, and bypasses the app setting.
        /// </summary>
        public MainDatabaseContext(string connectionname, int timeout = -1) : base(connectionname)
        {
            LoadConfigurationSettings(timeout);
        }

        /// <summary>
        /// The tenant's ConnectionName is evaluated in the base call, so a null config throws
        /// before Tenant is assigned.
        /// </summary>
        public MainDatabaseContext(ITenantConfig config, int timeout = -1) : base(config.ConnectionName)
        {
            Tenant = config;
            LoadConfigurationSettings(timeout);
        }


        /// <summary>
        /// Only this parameterless overload runs the tracker; the overload that takes a
        /// CancellationToken is not overridden here and goes straight to the base save. If tracking
        /// throws, the awaited exception propagates and nothing is written.
        /// </summary>
        public async override Task<int> SaveChangesAsync()
        {

            // Must complete before the base save, while the change tracker still holds the pending
            // entity states that the tracker inspects.
            await PanelChangeTrackerHelpers.TrackChangesInContextAsync(this);

            return await base.SaveChangesAsync();
        }

        /// <summary>
        /// Synchronous counterpart of SaveChangesAsync with the same ordering: tracking first, then
        /// the write; the return value is the base count of affected entries.
        /// </summary>
        public override int SaveChanges()
        {
            // Track changes for the panels
            PanelChangeTrackerHelpers.TrackChangesInContext(this);

            // call actual SaveChanges
            return base.SaveChanges();
        }

        /// <summary>
        /// Sets Database.CommandTimeout, in seconds, for all commands this context issues. Example:
        /// timeout 30 gives 30. Timeout -1 with DbCommandTimeout "60" gives 60. Timeout -1 with the
        /// setting absent or "abc" gives 180.
        /// </summary>
        private void LoadConfigurationSettings(int timeout)
        {
            // Set the sql command timeout based on the app settings (DbCommandTimeout) entry
            int commandTimeout = 0;

            // A timeout of -1 means the configured or default timeout is used.
            if (timeout != -1)
            {
                // Any value other than -1 is passed through unchanged, including 0, which reaches
                // the provider without being replaced by the default.
                this.Database.CommandTimeout = timeout;
            }
            else
            {
                // AppSettings returns null when the key is absent; that case and any unparsable
                // text both fall to COMMAND_TIMEOUT_DEFAULT.
                string strDbCommandTimeout = ConfigurationManager.AppSettings["DbCommandTimeout"];

                if ((strDbCommandTimeout != null) && (Int32.TryParse(strDbCommandTimeout, out commandTimeout)))
                    this.Database.CommandTimeout = commandTimeout;
                else
                    this.Database.CommandTimeout = COMMAND_TIMEOUT_DEFAULT;
            }
        }

        /// <summary>
        /// Fluent mapping applied when EF builds the model. EF caches that model per context type,
        /// so these rules are shared by every instance and connection rather than re-run per
        /// context.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // With this convention removed, EF no longer adds an index on each foreign key column,
            // so any such index has to be declared separately.
            modelBuilder.Conventions.Remove<ForeignKeyIndexConvention>();

            // Integer-style identity key generated by the database. After SaveChanges the
            // generated value is written back into Id, so new entities should leave Id unset.
            modelBuilder.Entity<AccessPrivilegeGroup>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Many-to-many between groups and users; EF maps it through a join table and maintains
            // its rows when either collection changes.
            modelBuilder.Entity<AccessPrivilegeGroup>()
                        .HasMany(a => a.Users)
                        .WithMany(a => a.AccessPrivillegeGroups);

            modelBuilder.Entity<AccessPrivilegeGroup>()
                        .HasMany(a => a.ReadersAssigned);

            // Deleted is not mapped, so it is neither stored nor loaded, and using it inside a
            // LINQ-to-Entities query fails at run time.
            modelBuilder.Entity<AccessPrivilegeGroup>()
                        .Ignore(a => a.Deleted);

            // Every group needs a Partition via PartitionId. With cascade off, a Partition that
            // still has groups cannot be deleted until those groups are removed or moved. The
            // Partition side configures the same link again further down, and both must stay in
            // agreement.
            modelBuilder.Entity<AccessPrivilegeGroup>()
                        .HasRequired(a => a.Partition)
                        .WithMany(a => a.AccessGroups)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            // Required schedule group link. With cascade off, a HolidayTimeZoneGroup referenced by
            // any access group stays undeletable until those references change.
            modelBuilder.Entity<AccessPrivilegeGroup>()
                        .HasRequired(a => a.HolidayTimeZoneGroup)
                        .WithMany(a => a.Groups)
                        .HasForeignKey(a => a.HolidayTimeZoneGroupId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Administrator>()
                .HasKey(a => a.Id)
                .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Ties each administrator to one Customer through CustomerId. The Customer side
            // repeats this relationship below, so a change here must be mirrored there.
            modelBuilder.Entity<Administrator>()
                        .HasRequired(a => a.Customer)
                        .WithMany(a => a.Administrators)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            // Marks Credentials as required without naming an inverse navigation or foreign key,
            // so EF chooses the mapping by convention.
            modelBuilder.Entity<Administrator>()
                        .HasRequired(a => a.Credentials);

            modelBuilder.Entity<Administrator>()
                        .Ignore(a => a.Deleted);

            // DisplayName exists only on the object; it is not a column and cannot appear in
            // database queries.
            modelBuilder.Entity<Administrator>()
                        .Ignore(a => a.DisplayName);

            // Mapping condition for Administrator rows that refers to the column by the string
            // name Password, so renaming that column is not caught by the compiler.
            modelBuilder.Entity<Administrator>().Map(m =>
            {
                m.Requires("Password");
            });

            modelBuilder.Entity<Card>()
                .HasKey(a => a.Id)
                .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Card-to-Customer link; the Customer.Cards mapping below describes the same
            // relationship from the other end.
            modelBuilder.Entity<Card>()
                .HasRequired(a => a.Customer)
                .WithMany(a => a.Cards)
                .HasForeignKey(a => a.CustomerId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Card>()
                        .Ignore(a => a.Deleted);

            modelBuilder.Entity<Customer>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Customer-side view of the links already set from User, Administrator, Reader and
            // Card. Every one is required with cascade off, so a Customer can be deleted only
            // after all its users, administrators, sites, description fields, readers and cards
            // are gone.
            modelBuilder.Entity<Customer>()
                        .HasMany(a => a.Users)
                        .WithRequired(a => a.Customer)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Customer>()
                        .HasMany(a => a.Administrators)
                        .WithRequired(a => a.Customer)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Customer>()
                        .HasMany(a => a.Sites)
                        .WithRequired(a => a.Customer)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Customer>()
                        .HasMany(a => a.UserDescriptionFields)
                        .WithRequired(a => a.Customer)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Customer>()
                        .HasMany(a => a.Readers)
                        .WithRequired(a => a.Customer)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Customer>()
                        .HasMany(a => a.Cards)
                        .WithRequired(a => a.Customer)
                        .HasForeignKey(a => a.CustomerId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<DBNotification>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Identity key for the Door type that is also reachable through AllDoors and Doors.
            modelBuilder.Entity<Door>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Each door must reference a HolidayTimeZoneGroup; with cascade off, the group cannot
            // be deleted while doors point at it.
            modelBuilder.Entity<Door>()
                        .HasRequired(a => a.HolidayTimeZoneGroup)
                        .WithMany(a => a.Doors)
                        .HasForeignKey(a => a.HolidayTimeZoneGroupId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Door>()
                        .Ignore(a => a.Deleted);

            modelBuilder.Entity<HardwarePanel>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Every reader belongs to exactly one panel. No foreign key is named here, but the
            // Reader mapping below configures the same link with ParentPanelId, so both statements
            // describe one relationship.
            modelBuilder.Entity<HardwarePanel>()
                        .HasMany(a => a.Readers)
                        .WithRequired(a => a.ParentPanel)
                        .WillCascadeOnDelete(false);

            // WithMany() with no argument means Customer has no navigation collection back to
            // panels. The link is reachable only from the panel side.
            modelBuilder.Entity<HardwarePanel>()
                .HasRequired(a => a.Customer)
                .WithMany()
                .WillCascadeOnDelete(false);

            // Each floor requires its parent Elevator. No foreign key property is named, so EF
            // uses a convention-based column, and deleting an Elevator with floors is blocked.
            modelBuilder.Entity<Elevator>()
                        .HasMany(a => a.Floors)
                        .WithRequired(a => a.Parent)
                        .WillCascadeOnDelete(false);

            // The following entries give the schedule and holiday entities database-generated
            // identity keys, the same pattern used for the entities above.
            modelBuilder.Entity<FloorTimeSpan>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<FloorTimeZone>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<DoorTimeSpan>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<DoorTimeZone>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<Holiday>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayFloorGroup>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayFloorGroupTimeSpan>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayFloorGroupTimeZone>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayDoorGroup>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayDoorGroupTimeSpan>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayUserGroup>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayUserGroupTimeSpan>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<HolidayUserGroupTimeZone>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Every partition-scoped schedule, holiday and group entity is required to have a
            // Partition through PartitionId, with cascade off on each link. A Partition therefore
            // cannot be deleted while any of these rows reference it; they must be deleted or
            // moved first.
            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.HolidayUserGroupTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.UserHolidayGroups)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.UserTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.DoorTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.DoorHolidayGroups)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.FloorHolidayGroups)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.Holidays)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.HolidayFloorGroupTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.HolidayDoorGroupTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            // Same relationship as the AccessPrivilegeGroup-side mapping earlier; both ends name
            // PartitionId and cascade off, and they must keep doing so.
            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.AccessGroups)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            // One-time-run door schedules are also partition-scoped and keep their Partition from
            // being deleted.
            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.DoorOneTimeRunTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Partition>()
                        .HasMany(a => a.FloorOneTimeRunTimeZones)
                        .WithRequired(a => a.Partition)
                        .HasForeignKey(a => a.PartitionId)
                        .WillCascadeOnDelete(false);

            // Reader-to-Customer link, mirrored by the Customer.Readers mapping above.
            modelBuilder.Entity<Reader>()
                .HasRequired(a => a.Customer)
                .WithMany(a => a.Readers)
                .HasForeignKey(a => a.CustomerId)
                .WillCascadeOnDelete(false);

            // Names ParentPanelId as the foreign key for the panel-reader relationship that the
            // HardwarePanel mapping declares without one.
            modelBuilder.Entity<Reader>()
                .HasRequired(a => a.ParentPanel)
                .WithMany(a=> a.Readers)
                .HasForeignKey(a => a.ParentPanelId);

            // Key configuration can follow the relationship calls because the fluent settings are
            // collected and applied to the model together.
            modelBuilder.Entity<Reader>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Each panel requires a Site. No foreign key property is named, so EF uses a
            // convention column, and a Site with panels cannot be deleted.
            modelBuilder.Entity<Site>()
                        .HasMany(a => a.Panels)
                        .WithRequired(a => a.Site)
                        .WillCascadeOnDelete(false);

            modelBuilder.Entity<Site>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // User-to-Customer link through CustomerId, duplicated from the Customer side; both
            // must agree on key and cascade settings.
            modelBuilder.Entity<User>()
                .HasRequired(a => a.Customer)
                .WithMany(a => a.Users)
                .HasForeignKey(a => a.CustomerId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<User>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<UserDescriptionField>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<UserTimeSpan>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Last identity key; UserTimeZone is also linked to Partition through the PartitionId
            // mapping above.
            modelBuilder.Entity<UserTimeZone>()
                        .HasKey(a => a.Id)
                        .Property(a => a.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
        }
    }
}
