/*
 * A live-tree site holding its devices together with an id, name, type and address. It serializes
 * with XML attributes and a Devices array whose Camera, Microphone and PtzCamera elements map to
 * concrete device classes. Workstation, Kollector and Transmitter are empty subclasses carrying
 * the same drag-drop attribute, so sites can be told apart by runtime type.
 */
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.Behaviors;
namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    [CanDragDropDevice( true )]
    public class LiveSite : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Holds the enum's default (zero) value until set.
        /// </summary>
        SiteType _type;

        public LiveSite()
        {
        }

        /// <summary>
        /// Created once. Devices has no setter, so XmlSerializer adds deserialized devices into
        /// this same instance.
        /// </summary>
        private LiveDeviceCollection _devices = new LiveDeviceCollection();
        ulong _id;
        string _name = string.Empty;

        private string _uri = string.Empty;

        /// <summary>
        /// Id carries no XmlAttribute, so XmlSerializer writes it as a child element rather than an
        /// attribute.
        /// </summary>
        public ulong Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                OnPropertyChanged( "Id" );
            }
        }

        [XmlArray]

        [XmlArrayItem( ElementName = "Camera", Type = typeof( LiveSimpleCamera ) )]
        [XmlArrayItem( ElementName = "Microphone", Type = typeof( LiveMicrophone ) )]
        [XmlArrayItem( ElementName = "PtzCamera", Type = typeof( LivePtzCamera ) )]
        public LiveDeviceCollection Devices
        {
            get
            {
                return _devices;
            }
        }

        [XmlAttribute]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                OnPropertyChanged( "Name" );
            }
        }

        [XmlAttribute]
        public SiteType Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                OnPropertyChanged( "Type" );
            }
        }

        [XmlAttribute]
        public string Uri
        {
            get
            {
                return _uri;
            }

            set
            {
                _uri = value;
                OnPropertyChanged( "URI" );
            }
        }
    }

    [CanDragDropDevice( true )]
    public class Workstation : LiveSite
    {
    }

    [CanDragDropDevice( true )]
    public class Kollector : LiveSite
    {
    }

    [CanDragDropDevice( true )]
    public class Transmitter : LiveSite
    {
    }
}
