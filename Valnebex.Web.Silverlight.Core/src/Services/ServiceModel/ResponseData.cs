/*
 * Defines XML-serializable response shapes, each a header plus a typed Data element under a
 * Response root. The XmlInclude attributes on ResponseData name the types XmlSerializer should
 * accept where a ResponseData is declared. HeaderedResponse creates its Header in its constructor,
 * so when the Header element is absent the deserialized object still has a default header instead
 * of null.
 */
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;
using Valnebex.Web.Silverlight.Core.DomainModel.Groups;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Services.ServiceModel
{
    [XmlInclude(typeof(GroupDevicesResponseData))]
    [XmlInclude(typeof(LoginResponseData))]
    [XmlInclude(typeof(LiveTreeSitesResponseData))]
    [XmlInclude(typeof(LiveTreeDevicesResponseData))]
    [XmlInclude(typeof(PlaybackTreeResponseData))]
    [XmlInclude(typeof(AlarmsResponseData))]
    [XmlInclude(typeof(GroupsResponseData))]
    public class ResponseData
    {
    }

    public class AlarmsData : ResponseData
    {
        [XmlArray]
        [XmlArrayItem(ElementName = "Alarm", Type = typeof(Alarm))]
        public AlarmCollection Alarms { get; set; }
    }
    public abstract class HeaderedResponse
    {
        public HeaderedResponse()
        {
            Header = new Header();
        }
        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }
    }

    [XmlRoot("Response")]
    public class AlarmsResponseData : HeaderedResponse
    {
        /// <summary>
        /// Data starts as an empty AlarmsData, so it is present even when the reply omits it.
        /// </summary>
        public AlarmsResponseData()
        {
            Data = new AlarmsData();
        }
        [XmlElement(ElementName = "Data")]
        public AlarmsData Data { get; set; }
    }

    public class CameraMaskingResponseData
    {
        public CameraMasking Masking { get; set; }
    }

    [XmlRoot("Response")]
    public class GetCameraMaskingResponseData : HeaderedResponse
    {
        /// <summary>
        /// Unlike AlarmsResponseData, Data is not created in advance and stays null when the reply
        /// has no Data element.
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public CameraMaskingResponseData Data { get; set; }
    }
}
