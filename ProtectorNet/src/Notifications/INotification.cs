/*
 * Describes one notification record. It holds the customer and site, a source and up to five
 * actors, each stored as a nullable id paired with a type string. It also carries a level,
 * category, component and identifier, a title and message, the panel event text, four timestamps,
 * five free data strings and camera association fields.
 */
using System;

namespace ProtectorNet.Notifications
{
    public interface INotification
    {
        int CustomerId { get; set; }
        string SiteName { get; set; }
        Int32 SiteId { get; set; }
        string SourceName { get; set; }
        /// <summary>
        /// SourceId, SourceType, PanelEvent and PanelEventType have only getters, so callers cannot
        /// assign them through this interface.
        /// </summary>
        Int32? SourceId { get;  }
        string SourceType { get;  }
        Int32? Actor1Id { get; set; }
        string Actor1Type { get; set; }
        Int32? Actor2Id { get; set; }
        string Actor2Type { get; set; }
        Int32? Actor3Id { get; set; } 
        string Actor3Type { get; set; }
        Int32? Actor4Id { get; set; } 
        string Actor4Type { get; set; }
        Int32? Actor5Id { get; set; } 
        string Actor5Type { get; set; }
        NotificationLevel Level { get; set; }
        NotificationCategory Category { get; set; }
        ComponentType Component { get; set; }
        NotificationType NotificationIdentifier { get; set; }
        string Title { get; set; }
        string Message { get; set; }
        string PanelEvent { get;  }
        string PanelEventType { get;  }
        /// <summary>
        /// LocalTime carries an offset, while the store and UTC times are plain DateTime values.
        /// </summary>
        DateTimeOffset LocalTime { get; set; }

        DateTime StoreTimeLocal { get; set; }

        DateTime StoreTimeUTC { get; set; }

        DateTime UtcTime { get; set; }

        string Data1 { get; set; }
        string Data2 { get; set; }
        string Data3 { get; set; }
        string Data4 { get; set; }
        string Data5 { get; set; }
        string CustomImage { get; set; }

        string CameraAssociationDevice { get; set; }
        string CameraAssociationTime { get; set; }

    }
}
