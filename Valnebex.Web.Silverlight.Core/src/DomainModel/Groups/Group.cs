/*
 * A named, addressable group of live devices. Name and Uri are XML attributes whose setters raise
 * no notification when the value is unchanged.
 */
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Groups
{
    public class Group : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Name of the group
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set
            {
                if ( _name == value )
                {
                    return;
                }

                _name = value;
                OnPropertyChanged( "Name" );
            }
        }

        /// <summary>
        /// Uri of the group
        /// </summary>
        [XmlAttribute]
        public string Uri
        {
            get { return _uri; }
            set
            { 
                // The equality check skips PropertyChanged when the same value is assigned again.
                if( _uri == value )
                {
                    return;
                }
                
                _uri = value;
                OnPropertyChanged("Uri");
            }
        }

        /// <summary>
        /// List of devices
        /// </summary> 
        [XmlArray]
        [XmlArrayItem( ElementName = "Camera", Type = typeof( LiveSimpleCamera ) )]
        [XmlArrayItem( ElementName = "Microphone", Type = typeof( LiveMicrophone ) )]
        [XmlArrayItem( ElementName = "PtzCamera", Type = typeof( LivePtzCamera ) )]
        public LiveDeviceCollection Devices 
        {
            get
            {
                return _liveDevices;
            }
        }

        private string _name = string.Empty;
        private string _uri = string.Empty;
        /// <summary>
        /// Created with the group and exposed without a setter. The XmlArrayItem mappings on
        /// Devices let XmlSerializer turn Camera, Microphone and PtzCamera elements into their
        /// concrete types, since LiveDevice itself is abstract.
        /// </summary>
        private LiveDeviceCollection _liveDevices = new LiveDeviceCollection();
    }
}
