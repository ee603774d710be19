/*
 * A playback database record with a name, an id, an archive flag and its TxSites, serialized with
 * XML attributes and a TxSite array. Unlike the live-tree collections, TxSites has a setter that
 * replaces the whole collection and raises PropertyChanged. Bindings therefore need to follow the
 * property rather than hold on to the old collection instance.
 */
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    public class Database : NotifyPropertyChangedBase
    {
        private string _name = string.Empty;
        private TxSiteCollection _txSites = new TxSiteCollection();
        private bool _isArchive;
        private ulong _id;

        [XmlAttribute]
        public bool IsArchive 
        {
            get { return _isArchive; }
            set 
            {
                _isArchive = value;
                OnPropertyChanged("IsArchive");
            }
        }

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        
        [XmlAttribute]
        public ulong ID 
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        [XmlArray]
        [XmlArrayItem( ElementName = "TxSite", Type = typeof( TxSite ) )]
        public TxSiteCollection TxSites 
        {
            get { return _txSites; }
            set
            {
                _txSites = value;
                OnPropertyChanged("TxSites");
            }
        }
    }
}
