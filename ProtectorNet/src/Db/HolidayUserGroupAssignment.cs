/*
 * Links a holiday, a holiday user group and a holiday user-group time zone through three required
 * foreign keys. Only the ids are serialized, not the navigation objects. Its partition is resolved
 * through the user group.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	[DataContract]
    public class HolidayUserGroupAssignment : IAffectPanelChanges ,IBelongToAPartitionIndirectly
    {

        [Ignore]
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges { get { return PanelChangeAffectsMethod.TimeSpans; } }

        [Key]
        [DataMember]
        public int Id { get; set; }

        [IgnoreDataMember]
        public HolidayUserGroupTimeZone TimeZone { get; set; }

        [DataMember]
        [Required]
        [ForeignKey("TimeZone")]
        public int TimeZoneId { get; set; }

        [IgnoreDataMember]
        public HolidayUserGroup UserGroup { get; set; }

        [DataMember]
        [Required]
        [ForeignKey("UserGroup")]
        public int UserGroupId { get; set; }

        [IgnoreDataMember]
        public Holiday Holiday { get; set; }

        [DataMember]
        [Required]
        [ForeignKey("Holiday")]
        public int HolidayId { get; set; }


        public HolidayUserGroupAssignment()
        {
        }


        /// <summary>
        /// Sets only the navigation properties; the three id properties are not assigned here.
        /// </summary>
        public HolidayUserGroupAssignment(Holiday holiday, HolidayUserGroupTimeZone tz,HolidayUserGroup group)
        {
            Holiday = holiday;
            TimeZone = tz;
            UserGroup = group;
        }
        public int GetPartitionId(MainDatabaseContext dbContext)
        {
            // Resolves the partition through UserGroupId rather than the time zone; returns 0 when
            // no group matches.
            return dbContext.HolidayUserGroups.Where(a => a.Id == UserGroupId).Select(a => a.PartitionId).FirstOrDefault();
        }
	}
}
