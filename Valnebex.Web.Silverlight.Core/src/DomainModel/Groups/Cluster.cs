/*
 * A named, bindable cluster holding a GroupsCollection created with it. Name is an XML attribute
 * and raises PropertyChanged only when the value actually changes. Groups has no setter, so
 * callers fill the existing collection rather than replace it.
 */
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Groups
{
    public class Cluster : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Name of the cluster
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
        /// List of Groups
        /// </summary> 
        public GroupsCollection Groups 
        {
            get
            {
                return _groups;
            }
        }

        private string _name = string.Empty;
        private GroupsCollection _groups = new GroupsCollection();
    }
}
