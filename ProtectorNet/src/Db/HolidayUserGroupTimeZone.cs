/*
 * Holds a named holiday time zone for user groups, owned by a partition and soft-deleted through
 * DeletedOn, whose spans must cover one whole day when validated. Validate hands every check to
 * ValidateTimeSpans, which applies its rules only while the zone is active and its span list is
 * loaded. The public constructor starts with an empty span list, while the protected one leaves
 * the list null, so validation skips the span rules. Activate revives a soft-deleted zone under a
 * new name and description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayUserGroupTimeZone : ISoftDeletable, IAmVersioned, IValidatableObject, IActor,
		IBelongToAPartition, IAffectPanelChanges
    {
		[Ignore, NotMapped, IgnoreDataMember]
		public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges
		{
			get
			{
				// This is a fixed value reported through IAffectPanelChanges, and it is neither
				// stored nor serialized.
				return PanelChangeAffectsMethod.OnLicenseAssociatedGroup;
			}
		}

		[Key, DataMember]
        public int Id { get; set; }

        [Required]
        [StringLength(60, MinimumLength = 2)]
        [DataMember]
		[MayNotContainValidator( new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' } )]
		[FieldDescription( "HolidayUserGroupTimeZone_Name_Description" )]
		[PlaceHolder( "HolidayUserGroupTimeZone_Name_PlaceHolder" )]
		[Display( Name = "HolidayUserGroupTimeZone_Name_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[ProtectorNet.Db.ModelBinder.SupportsModelBinding]
		[IgnorePanelChange]
		public string Name { get; set; }

        [DataMember]
        [StringLength(255)]
		[MayNotContainValidator( new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' } )]
		[FieldDescription( "HolidayUserGroupTimeZone_Description_Description" )]
		[PlaceHolder( "HolidayUserGroupTimeZone_Description_PlaceHolder" )]
		[Display( Name = "HolidayUserGroupTimeZone_Description_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		[ProtectorNet.Db.ModelBinder.SupportsModelBinding]
		[IgnorePanelChange]
		public string Description { get; set; }

		/// <summary>
		/// The Range attribute limits accepted values to 0 through 255 inclusive.
		/// </summary>
		[Range(0,255)]
		[Required]
		[DataMember]
		[FieldDescription( "HolidayUserGroupTimeZone_CustomerIdentifier_Description" )]
		[PlaceHolder( "HolidayUserGroupTimeZone_CustomerIdentifier_PlaceHolder" )]
		[Display( Name = "HolidayUserGroupTimeZone_CustomerIdentifier_Label", ResourceType = typeof( ProtectorNet.Resources.ModelFieldDescriptions ) )]
		public int CustomerIdentifier{get; set; }

		/// <summary>
		/// True once DeletedOn has a value; Activate is the only code here that sets DeletedOn back
		/// to null.
		/// </summary>
		[Bindable(false),IgnoreDataMember]
		public bool Deleted
		{
			get
			{
				if( DeletedOn == null )
				{
					return false;
				}

				return true;
			}
		}


        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// This is an EF row version. A save over a row changed since it was loaded fails with a
        /// concurrency exception.
        /// </summary>
        [ConcurrencyCheck, Timestamp]
        public Byte[] TimeStamp { get; set; }

        /// <summary>
        /// The collection is not virtual, so EF lazy loading does not fill it. It stays null unless
        /// set or loaded with the zone.
        /// </summary>
        [DataMember]
        public ICollection<HolidayUserGroupTimeSpan> TimeSpans { get; set; }

        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }

        [Required]
        [DataMember]
        [ForeignKey("Partition")]
        [DisplayName("Partition")]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        public virtual ICollection<HolidayUserGroup> AssociatedGroups { get; set; }

        /// <summary>
        /// It starts with an empty list, so the span rules run at once; with no spans, the stop
        /// check fails.
        /// </summary>
        public HolidayUserGroupTimeZone(string name, string description = null)
        {
            this.Name = name;
            this.Description = description;
            
            this.TimeSpans = new List<HolidayUserGroupTimeSpan>();
        }

        /// <summary>
        /// This constructor leaves TimeSpans null, which makes ValidateTimeSpans skip every span
        /// rule until a list is assigned.
        /// </summary>
        protected HolidayUserGroupTimeZone()
        {
            this.TimeSpans = null;
        }

        /// <summary>
        /// A valid zone returns a list holding one ValidationResult.Success entry rather than an
        /// empty list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate( ValidationContext validationContext )
        {
            var res = new List<ValidationResult>();
            res.AddRange( this.ValidateTimeSpans( validationContext ) );
            return res;
        }


        /// <summary>
        /// Runs only for an active zone with a loaded span list. Rules: at most 4 spans, the first
        /// starts at minute 0, each later span starts one minute after the previous stop, and the
        /// last stops at minute 1439 or later. Example: 0–479, 480–1019 and 1020–1439 pass, while a
        /// second span starting at 481 fails.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans( ValidationContext validationContext )
        {
            var res = new List<ValidationResult>();

            if( this.TimeSpans != null )
            {
                if (DeletedOn == null)
                {
                    // A fifth span adds this error, but the walk below still checks every span.
                    if (this.TimeSpans.Count > 4)
                    {
                        res.Add(
                            new ValidationResult(
                                String.Format(
                                    "User Holiday Time Zone only Supports {0} spans but Time Zone contains {1}",
                                    4, this.TimeSpans.Count)));
                    }

                    // neededStart tracks where the next span must begin, and neededStop holds the
                    // last stop seen.
                    int neededStart = 0;
                    int neededStop = 0;
                    // Spans are checked in the collection's own order and are not sorted first, so
                    // correct spans stored out of order fail.
                    foreach (var span in this.TimeSpans)
                    {
                        // Only the time of day counts: 08:00 on any date gives 480.
                        double startMins = (span.StartTime - span.StartTime.Date).TotalMinutes;
                        if (startMins != neededStart)
                        {
                            res.Add(
                                new ValidationResult(String.Format(
                                    "Expected a TimeSpan " +
                                    " Starting at {0} but TimeSpan Started at {1} this is invalid", neededStart,
                                    startMins)));
                        }

                        // The cast truncates seconds, so a stop at 07:59:30 counts as 479, and the
                        // next span must then start at 480.
                        neededStop = (int) (span.StopTime - span.StopTime.Date).TotalMinutes;
                        neededStart = neededStop + 1;
                    }

                    // 1439 minutes is 23:59. With no spans, neededStop stays 0 and this check
                    // fails.
                    if (neededStop < 1439)
                    {
                        res.Add(
                            new ValidationResult(String.Format(
                                "Expected a TimeSpan Stopping at 1439 but TimeSpan Stopped at {0} this is invalid",
                                neededStop)));
                    }
                }
			}

			// When no rule failed, or the checks were skipped, the list gets a single Success
			// entry.
			if( res.Count == 0 )
			{
				res.Add( ValidationResult.Success );
			}

            return res;
        }

        public HolidayUserGroupTimeZone Activate( string name, string description )
        {
			// Only a soft-deleted zone can be activated, and a zone that is already active throws.
			if( DeletedOn == null )
			{
				throw new InvalidOperationException("Holiday User Group Time Zone Already Active");
			}

            Name = name;
            Description = description;
            // Clearing DeletedOn is what makes Deleted false again. TimeSpans are left as they
            // were.
            DeletedOn = null;
            return this;
        }
    }
}
