/*
 * Named site with a numeric ID and an observable device list. Name and ID are serialized as XML
 * attributes, and Devices as an array of PlaybackCamera items.
 */
using System;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    public class TxSite : NotifyPropertyChangedBase
    {
        private string _name = string.Empty;
        private UInt64 _id;
        private PlaybackDeviceCollection _devices = new PlaybackDeviceCollection();

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        [XmlAttribute]
        public UInt64 ID
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("ID"); }
        }

        /// <summary>
        /// Array items are read and written under the element name PlaybackCamera as PlaybackCamera
        /// instances. Assigning Devices replaces the whole collection and notifies.
        /// </summary>
        [XmlArrayItem(ElementName="PlaybackCamera", Type=typeof(PlaybackCamera))]
        [XmlArray]
        public PlaybackDeviceCollection Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }
    }
}
