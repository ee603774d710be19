/*
 * A playback-tree site flagged as drag-and-drop capable. It carries a name, a type, a URI and a
 * numeric ID, all serialized as XML attributes, plus an observable list of databases serialized as
 * an array. Each setter raises change notification.
 */
using System;
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.Behaviors;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;

namespace Valnebex.Web.Silverlight.Core.DomainModel
{
    [CanDragDropDevice(true)]
    public class PlaybackSite : NotifyPropertyChangedBase
    {
        private Playback.DatabaseCollection _databases = new Playback.DatabaseCollection();
        private string _name = string.Empty;
        private ulong _id;
        private string _uri = string.Empty;
        private SiteType _type;

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        [XmlAttribute]
        public SiteType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        [XmlAttribute]
        public string Uri
        {
            get { return _uri; }
            set { _uri = value; OnPropertyChanged("URI"); }
        }

        [XmlAttribute]
        public UInt64 ID
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("ID"); }
        }

        /// <summary>
        /// Each array item is read and written as a Database element. Assigning Databases replaces
        /// the whole collection rather than merging into it.
        /// </summary>
        [XmlArrayItem(ElementName="Database", Type=typeof(Playback.Database))]
        [XmlArray]
        public Playback.DatabaseCollection Databases
        {
            get { return _databases; }
            set { _databases = value; OnPropertyChanged("Databases"); }
        }
    }
}
