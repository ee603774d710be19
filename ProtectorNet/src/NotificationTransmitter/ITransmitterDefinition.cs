/*
 * Declares the settings a transmitter definition carries: name, filter, notification types and
 * category, property values and options, plus the target URL, method, body format, request type
 * and XML namespace. Both enums are DataContract types with every member marked EnumMember.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Notifications;

namespace ProtectorNet.NotificationTransmitter
{
    /// <summary>
    /// Body format selected through the definition's Format property.
    /// </summary>
    [DataContract]
    public enum HttpFormat
    {
        [EnumMember]
        JSON,
        [EnumMember]
        XML
    }

    [DataContract]
    public enum RequestType
    {
        [EnumMember]
        HTTP,
        [EnumMember]
        IP,
    }

    public interface ITransmitterDefinition
    {
        int UniqueId { get; set; }
        string Name { get; set; }
        string Filter { get; set; }
        List<NotificationType> NotificationTypes { get; set; }
        NotificationCategory Category { get; set; }
        Dictionary<string, string> PropertyValues { get; set; }
        Dictionary<string, string> Options { get; set; }
        string Url { get; set; }
        string Method { get; set; }
        HttpFormat Format { get; set; }
        RequestType RequestType { get; set; } 
        string Xmlns { get; set; }
    }
}
