/*
 * Maps one notification row to the Notifications table, carrying both Entity Framework and
 * ServiceStack OrmLite attributes, and marks which members go into its data contract. Each enum
 * value is held in a typed property paired with an int property that is the mapped column, and
 * both read the same value. Source and the five actors are write-only properties that split an
 * IActor into an Id and a short type name. The internal constructor fills the row through those
 * setters. Times are kept in UTC, and the local views convert on every read and write.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Notifications;
using ServiceStack.DataAnnotations;

namespace ProtectorNet.Db
{
	/// <summary>
	/// Table and Alias give the same name, so EF and OrmLite use the same rows. Because the class
	/// carries DataContract, only members marked DataMember are serialized; Component, Category,
	/// Level, Data1 to Data5, SourceName and CustomImage are left out.
	/// </summary>
	[Table( "Notifications" )]
	[DataContract]
	[Alias( "Notifications" )]
	public class DBNotification : IBelongToACustomer
	{
		/// <summary>
		/// Key marks it for EF and AutoIncrement for OrmLite, so the value is assigned on insert
		/// rather than by callers.
		/// </summary>
		[DataMember, Key, AutoIncrement]
		public int Id { get; set; }

		[Required, DisplayName( "Customer" ), ForeignKey( "Customer" ), DataMember]
		public int CustomerId { get; set; }

        [IgnoreDataMember]
		public virtual Customer Customer { get; set; }

		[Required, DisplayName( "Partition" ), ForeignKey( "Partition" ), DataMember]
		public int PartitionId { get; set; }

		[IgnoreDataMember]
		public virtual Partition Partition { get; set; }


		/// <summary>
		/// Has no storage of its own. A read converts UtcTime to the machine's local zone, and a
		/// write converts back. With a UTC+2 clock, setting 10:00 stores 08:00.
		/// </summary>
		[IgnoreDataMember]
		public DateTime LocalTime
		{
			get
			{
				return UtcTime.ToLocalTime();
			}
			set
			{
				// ToUniversalTime returns a value of Kind Utc unchanged, and it treats a value of
				// Kind Unspecified as local time.
				UtcTime = value.ToUniversalTime();
			}
		}
		
        [DataMember]
		public DateTime UtcTime { get; set; }

		/// <summary>
		/// Same conversion as LocalTime, but over StoreTimeUTC, and NotMapped keeps it out of the
		/// EF model.
		/// </summary>
		[NotMapped, IgnoreDataMember]
		public DateTime StoreTimeLocal
		{
			get
			{
				return StoreTimeUTC.ToLocalTime();
			}
			set
			{
				StoreTimeUTC = value.ToUniversalTime();
			}
		}

        [DataMember]
		public DateTime StoreTimeUTC { get; set; }

		/// <summary>
		/// This is the typed view only; EF stores the value through ComponentValue under the column
		/// name Component.
		/// </summary>
		[NotMapped]
		public ComponentType Component { get; set; }

		[Column( "Component" ), Alias( "Component" ), IgnoreDataMember]
		public int ComponentValue
		{
			get
			{
				// The cast accepts any int, so a stored 99 loads as (ComponentType)99 even if no
				// member has that number.
				return (int)Component;
			}
			set
			{
				Component = (ComponentType)value;
			}
		}
		
		[NotMapped]
		public NotificationCategory Category { get; set; }
		
		/// <summary>
		/// This is the stored twin of Category and shares its value through casts in both
		/// directions, as ComponentValue does.
		/// </summary>
		[Column( "Category" ), Alias( "Category" ), IgnoreDataMember]
		public int CategoryValue
		{
			get
			{
				return (int)Category;
			}
			set
			{
				Category = (NotificationCategory)value;
			}
		}

        /// <summary>
        /// These are free-text slots capped at 255 characters. They have no DataMember, so
        /// serialized copies omit them.
        /// </summary>
        [StringLength( 255 )]
		public string Data1 { get; set; }

        [StringLength( 255 )]
        public string Data2 { get; set; }

        [StringLength( 255 )]
        public string Data3 { get; set; }

        [StringLength( 255 )]
        public string Data4 { get; set; }

        [StringLength( 255 )]
        public string Data5 { get; set; }

		/// <summary>
		/// Unlike the other enums, this one is serialized directly, while its int twin below is the
		/// column that EF stores.
		/// </summary>
		[NotMapped, DataMember]
		public NotificationType NotificationIdentifier { get; set; }

		[Column( "NotificationIdentifier" ), Alias( "NotificationIdentifier" ), IgnoreDataMember]
		public int NotificationIdentifierValue
		{
			get
			{
				return (int)NotificationIdentifier;
			}
			set
			{
				NotificationIdentifier = (NotificationType)value;
			}
		}

		[NotMapped]
		public NotificationLevel Level { get; set; }

		/// <summary>
		/// This is the stored twin of Level, and any int written here becomes that enum value
		/// unchecked.
		/// </summary>
		[Column( "Level" ), Alias( "Level" ), IgnoreDataMember]
		public int LevelValue
		{
			get
			{
				return (int)Level;
			}
			set
			{
				Level = (NotificationLevel)value;
			}
		}

        /// <summary>
        /// SetPanelEvent fills this with the runtime type name of a panel event, and PanelEvent
        /// with its text.
        /// </summary>
        [DataMember, StringLength(96)]
		public string PanelEventType { get; set; }

        [DataMember, StringLength(96)]
        public string PanelEvent { get; set; }

        [DataMember, StringLength(255)]
        public string Title { get; set; }


        [DataMember, StringLength(2048)]
		public string Message { get; set; }

		//Source
		[DataMember, StringLength(64)]
		public string SourceType { get; set; }

		/// <summary>
		/// This is null together with SourceType whenever Source was set to null.
		/// </summary>
		[DataMember]
		public int? SourceId { get; set; }

        /// <summary>
        /// Only the constructor sets this, from source.Name. It is neither stored nor serialized.
        /// </summary>
        [NotMapped]
        public string SourceName { get; set; }

		[NotMapped, IgnoreDataMember]
		public IActor Source
		{
			// This property is write-only; the source can be read back only through SourceId and
			// SourceType.
			set
			{
				if( value == null )
				{
					SourceId = null;
					SourceType = null;
				}
				else
				{
					// Source Type can either be the same or different than Actor Type
					SourceId = value.Id;
					// GetObjectType maps an EF proxy type back to its entity type. Its full name
					// is then cut to the last dot-separated part, so ProtectorNet.Db.Door becomes
					// Door.
					SourceType = System.Data.Entity.Core.Objects.ObjectContext.GetObjectType( value.GetType() ).ToString().Split( new [] { '.' }, StringSplitOptions.RemoveEmptyEntries ).Last();
				}
			}
		}

		//Actor 1
        [DataMember]
		public string Actor1Type { get; set; }

        [DataMember]
		public int? Actor1Id { get; set; }
        /// <summary>
        /// Same split as Source: a null value clears both Actor1 fields, and any other value stores
        /// its Id and short type name.
        /// </summary>
        [NotMapped, IgnoreDataMember]
		public IActor Actor1
		{
			set
			{
				if( value == null )
				{
					Actor1Id = null;
					Actor1Type = null;
				}
				else
				{
					// Source Type can either be the same or different than Actor Type
					Actor1Id = value.Id;
					Actor1Type = System.Data.Entity.Core.Objects.ObjectContext.GetObjectType( value.GetType() ).ToString().Split( new [] { '.' }, StringSplitOptions.RemoveEmptyEntries ).Last();
				}
			}
		}

		//Actor 2
        [DataMember]
		public string Actor2Type { get; set; }

        [DataMember]
        public int? Actor2Id { get; set; }
        /// <summary>
        /// Same pattern as Actor1, writing Actor2Id and Actor2Type.
        /// </summary>
        [NotMapped, IgnoreDataMember]
		public IActor Actor2
		{
			set
			{
				if( value == null )
				{
					Actor2Id = null;
					Actor2Type = null;
				}
				else
				{
					// Source Type can either be the same or different than Actor Type
					Actor2Id = value.Id;
					Actor2Type = System.Data.Entity.Core.Objects.ObjectContext.GetObjectType( value.GetType() ).ToString().Split( new [] { '.' }, StringSplitOptions.RemoveEmptyEntries ).Last();
				}
			}
		}

		//Actor 3
        [DataMember]
		public string Actor3Type { get; set; }

        [DataMember]
        public int? Actor3Id { get; set; }
        /// <summary>
        /// Same pattern as Actor1, writing Actor3Id and Actor3Type.
        /// </summary>
        [NotMapped, IgnoreDataMember]
		public IActor Actor3
		{
			set
			{
				if( value == null )
				{
					Actor3Id = null;
					Actor3Type = null;
				}
				else
				{
					// Source Type can either be the same or different than Actor Type
					Actor3Id = value.Id;
					Actor3Type = System.Data.Entity.Core.Objects.ObjectContext.GetObjectType( value.GetType() ).ToString().Split( new [] { '.' }, StringSplitOptions.RemoveEmptyEntries ).Last();
				}
			}
		}

		//Actor 4
        [DataMember]
		public string Actor4Type { get; set; }

        [DataMember]
        public int? Actor4Id { get; set; }
        /// <summary>
        /// Same pattern as Actor1, writing Actor4Id and Actor4Type.
        /// </summary>
        [NotMapped, IgnoreDataMember]
		public IActor Actor4
		{
			set
			{
				if( value == null )
				{
					Actor4Id = null;
					Actor4Type = null;
				}
				else
				{
					// Source Type can either be the same or different than Actor Type
					Actor4Id = value.Id;
					Actor4Type = System.Data.Entity.Core.Objects.ObjectContext.GetObjectType( value.GetType() ).ToString().Split( new [] { '.' }, StringSplitOptions.RemoveEmptyEntries ).Last();
				}
			}
		}

		//Actor 5
        [DataMember]
		public string Actor5Type { get; set; }

        [DataMember]
		public int? Actor5Id { get; set; }

        /// <summary>
        /// This is computed on each read from NotificationIdentifier through DescriptiveEnumHelper.
        /// It is serialized but not stored.
        /// </summary>
        [DataMember, NotMapped]
		public string EventDescription
		{
			get
			{
				return DescriptiveEnumHelper.GetDescriptionForEnum<ProtectorNet.Notifications.NotificationType>( NotificationIdentifier );
			}
		}

		/// <summary>
		/// Same pattern as Actor1, writing Actor5Id and Actor5Type.
		/// </summary>
		[NotMapped, IgnoreDataMember]
		public IActor Actor5
		{
			set
			{
				if( value == null )
				{
					Actor5Id = null;
					Actor5Type = null;
				}
				else
				{
					// Source Type can either be the same or different than Actor Type
					Actor5Id = value.Id;
					Actor5Type = System.Data.Entity.Core.Objects.ObjectContext.GetObjectType( value.GetType() ).ToString().Split( new [] { '.' }, StringSplitOptions.RemoveEmptyEntries ).Last();
				}
			}
		}

        /// <summary>
        /// Ignore keeps it out of OrmLite and NotMapped keeps it out of EF, so it lives only in
        /// memory.
        /// </summary>
        [NotMapped, Ignore]
		public string CustomImage { get; set; }

		/// <summary>
		/// A way to cache name to reduce queries in log race conditions. This value does not store in the db.
		/// </summary>
		[Ignore, NotMapped, IgnoreDataMember]
		public string SiteName { get; set; }

		/// <summary>
		/// A way to cache name to reduce queries in log race conditions. This value does not store in the db.
		/// </summary>
		[Ignore, NotMapped, IgnoreDataMember]
		public int SiteId { get; set; }



		/// <summary>
		/// The camera association values are kept as plain strings, and no format is checked here.
		/// </summary>
		[DataMember]
		public string CameraAssociationDevice { get; set; }
		[DataMember]
		public string CameraAssociationTime { get; set; }

        public DBNotification()
        {
        }

		/// <summary>
		/// CustomerId, PartitionId and StoreTimeUTC are not set here, so they keep their default
		/// values until a caller assigns them.
		/// </summary>
		internal DBNotification( DateTime notificationTime, ProtectorNet.Notifications.ComponentType componentType,
			NotificationCategory category, ProtectorNet.Notifications.NotificationType notType, NotificationLevel level,
			string title, string message, IActor source,
			IActor actor1 = null, IActor actor2 = null, IActor actor3 = null, IActor actor4 = null, IActor actor5 = null )
		{
			// The incoming time is converted to UTC first, so a local 10:00 on a UTC+2 machine is
			// stored as 08:00.
			UtcTime = notificationTime.ToUniversalTime();
			Component = componentType;
			Category = category;
			NotificationIdentifier = notType;
			Level = level;
			Title = title;
			Message = message;
			// Going through the setters fills each Id and Type pair. An actor left at its null
			// default clears its pair.
			Source = source;
			Actor1 = actor1;
			Actor2 = actor2;
			Actor3 = actor3;
			Actor4 = actor4;
			Actor5 = actor5;
			// This caches the display name that the write-only Source property cannot give back.
			SourceName = source != null ? source.Name : null;
		}


		/// <summary>
		/// The struct and IConvertible constraint admits enums and primitive values.
		/// </summary>
		internal void SetPanelEvent<ET>(ET val) where ET : struct, IConvertible
        {
            // GetType on the boxed value gives the runtime type's full name. For an enum, ToString
            // gives the member name, or the number if no member matches.
            PanelEventType = val.GetType().ToString();
            PanelEvent = val.ToString();
        }
			
	}
}
