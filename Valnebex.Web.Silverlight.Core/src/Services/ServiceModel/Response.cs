/*
 * Typed shapes for the web service's XML replies, read by XmlSerializer. Each Get...Response class
 * pairs the shared header inherited from HeaderedResponse with a payload in Data that is specific
 * to that reply. All of them use the root element name "Response", so the XML does not say which
 * class fits: the caller picks the class to read a reply into. Device and site lists use
 * XmlArrayItem to bind each child element name to a domain subtype, and each wrapper constructor
 * fills Data before any XML is read.
 */
using System;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.Services.ServiceModel
{
    public class GroupDevicesResponseData : ResponseData
    {
        /// <summary>
        /// Each child of the Devices element is built as the type bound to its element name, so a
        /// PtzCamera element becomes a LivePtzCamera and one collection can hold mixed device
        /// kinds.
        /// </summary>
        [XmlArray, XmlArrayItem(ElementName = "Microphone", Type = typeof(DomainModel.LiveTree.LiveMicrophone)),
         XmlArrayItem(ElementName = "SimpleCamera", Type = typeof(DomainModel.LiveTree.LiveSimpleCamera)),
         XmlArrayItem(ElementName = "PtzCamera", Type = typeof(DomainModel.LiveTree.LivePtzCamera))]
        public DomainModel.LiveTree.LiveDeviceCollection Devices { get; set; }
    }

    [XmlRoot("Response")]
    public class GetListOfGroupDevicesResponseData : HeaderedResponse
    {
        /// <summary>
        /// Filling Data here means a reply with no Data element still leaves a non-null payload,
        /// because XmlSerializer only sets properties whose elements it finds.
        /// </summary>
        public GetListOfGroupDevicesResponseData()
        {
            Data = new GroupDevicesResponseData();
        }
        /// <summary>
        /// "new" hides the inherited Data with the payload type of this reply.
        /// </summary>
        public new GroupDevicesResponseData Data { get; set; }
    }

    public class GroupsResponseData : ResponseData
    {
        public DomainModel.Groups.Cluster ClusterCollection { get; set; }
    }

    [XmlRoot("Response")]
    public class GetListOfGroupsResponseData : HeaderedResponse
    {
        public GetListOfGroupsResponseData()
        {
            Data = new GroupsResponseData();
        }
        public new GroupsResponseData Data { get; set; }
    }

    /// <summary>
    /// Status block of each reply. SettingsService treats any Result other than 0 as a failed
    /// request.
    /// </summary>
    public class Header
    {
        public int Result { get; set; }
        public string Description { get; set; }
        public int Context { get; set; }
    }

    public class LiveTreeDevicesResponseData : ResponseData
    {
        /// <summary>
        /// These are the same three element-to-type bindings as in GroupDevicesResponseData, listed
        /// in a different order. The element name, not the order, decides each item's type.
        /// </summary>
        [XmlArray, XmlArrayItem(ElementName = "SimpleCamera", Type = typeof(DomainModel.LiveTree.LiveSimpleCamera)),
         XmlArrayItem(ElementName = "Microphone", Type = typeof(DomainModel.LiveTree.LiveMicrophone)),
         XmlArrayItem(ElementName = "PtzCamera", Type = typeof(DomainModel.LiveTree.LivePtzCamera))]
        public DomainModel.LiveTree.LiveDeviceCollection Devices { get; set; }
    }

    [XmlRoot("Response")]
    public class GetDeviceListResponse : HeaderedResponse
    {
        public GetDeviceListResponse()
        {
            Data = new LiveTreeDevicesResponseData();
        }
        [XmlElement(ElementName = "Data")]
        public new LiveTreeDevicesResponseData Data { get; set; }
    }

    public class LiveTreeSitesResponseData : ResponseData
    {
        public DomainModel.LiveTree.LiveSiteCollection Sites { get; set; }
    }

    public class GetListOfSitesResponseData
    {
        /// <summary>
        /// Kollector and Transmitter elements both go into Sites, each as its own subtype.
        /// </summary>
        [XmlArray, XmlArrayItem(ElementName = "Kollector", Type = typeof(DomainModel.LiveTree.Kollector)),
        XmlArrayItem(ElementName = "Transmitter", Type = typeof(DomainModel.LiveTree.Transmitter))] //added transmitters
        public DomainModel.LiveTree.LiveSiteCollection Sites { get; set; }

    }

    [XmlRoot("Response")]
    public class GetListOfSitesResponse : HeaderedResponse
    {
        public GetListOfSitesResponse()
        {
            Data = new GetListOfSitesResponseData();
        }
        public new GetListOfSitesResponseData Data { get; set; }
    }

    public class LoginResponseData : ResponseData
    {
        public string User { get; set; }
        /// <summary>
        /// ServerTime is kept as the raw text of the element and is not parsed into a date here.
        /// </summary>
        [XmlElement(ElementName = "ServerTime")]
        public string ServerTime { get; set; }
        [XmlElement(ElementName = "ValnebexId")]
        public string ValnebexId { get; set; }
    }

    [XmlRoot("Response")]
    public class GetLoginResponseData : ServiceModel.HeaderedResponse
    {
        public GetLoginResponseData()
        {
            Data = new LoginResponseData();
        }
        [XmlElement(ElementName = "Data")]
        public new LoginResponseData Data { get; set; }
    }

    public class GetListOfPlaybackDatabasesResponseData
    {
        public Silverlight.Core.DomainModel.Playback.DatabaseCollection Databases { get; set; }
    }

    [XmlRoot("Response")]
    public class GetListOfPlaybackDatabasesRespose : ServiceModel.HeaderedResponse
    {
        public GetListOfPlaybackDatabasesRespose()
        {
            Data = new GetListOfPlaybackDatabasesResponseData();
        }

        public new GetListOfPlaybackDatabasesResponseData Data { get; set; }
    }

    public class GetListOfPlaybackDevicesResposeResponseData
    {
        /// <summary>
        /// PlaybackCamera and PlaybackMicrophone elements become their matching subtypes inside one
        /// PlaybackDevices collection.
        /// </summary>
        [XmlArray, XmlArrayItem(ElementName = "PlaybackCamera", Type =
     typeof(DomainModel.Playback.PlaybackCamera)),
     XmlArrayItem(ElementName = "PlaybackMicrophone", Type = typeof(DomainModel.Playback.PlaybackMicrophone))]
        public Silverlight.Core.DomainModel.Playback.PlaybackDeviceCollection PlaybackDevices { get; set; }
    }
    [XmlRoot("Response")]
    public class GetListOfPlaybackDevicesRespose : ServiceModel.HeaderedResponse
    {
        public GetListOfPlaybackDevicesRespose()
        {
            Data = new GetListOfPlaybackDevicesResposeResponseData();
        }

        public new GetListOfPlaybackDevicesResposeResponseData Data { get; set; }
    }

    public class PlaybackTreeResponseData : ResponseData
    {
        public Silverlight.Core.DomainModel.PlaybackSiteCollection Sites { get; set; }

    }

    public class GetListOfPlaybackSitesResponseData
    {
        public Silverlight.Core.DomainModel.PlaybackSiteCollection Sites { get; set; }

    }



    [XmlRoot("Response")]
    public class GetListOfPlaybackSitesRespose : ServiceModel.HeaderedResponse
    {
        public GetListOfPlaybackSitesRespose()
        {
            Data = new GetListOfPlaybackSitesResponseData();
        }

        public new GetListOfPlaybackSitesResponseData Data { get; set; }
    }

    public class GetListOfPlaybackTxSitesResponseData
    {
        public Valnebex.Web.Silverlight.Core.DomainModel.Playback.TxSiteCollection TxSites { get; set; } 

    }

    [XmlRoot("Response")]
    public class GetListOfPlaybackTxSitesRespose : ServiceModel.HeaderedResponse
    {
        public GetListOfPlaybackTxSitesRespose()
        {
            Data = new GetListOfPlaybackTxSitesResponseData();
        }

        public new GetListOfPlaybackTxSitesResponseData Data { get; set; }
    }
    /// <summary>
    /// This reply shape has no specific payload type, so Data uses the base ResponseData.
    /// XmlSerializerCache hands out its serializer through GetResponseSerializer.
    /// </summary>
    [XmlRoot("Response")]
    public class Response : HeaderedResponse
    {
        public new ResponseData Data { get; set; }
    }
    public class LiveCameraData : ResponseData
    {
        public int CameraContext { get; set; }
    }

    [XmlRoot("Response")]
    public class StartLiveCameraResponseData : HeaderedResponse
    {
        public StartLiveCameraResponseData()
        {
            Data = new LiveCameraData();
        }
        [XmlElement(ElementName = "Data")]
        public new LiveCameraData Data { get; set; }
    }
}
