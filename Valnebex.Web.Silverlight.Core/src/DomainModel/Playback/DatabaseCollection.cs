/*
 * An observable list of Database records whose XML root element is named Databases, with no
 * namespace.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [XmlRoot("Databases", Namespace = "")]
    public class DatabaseCollection : ObservableCollection< Database >
    {
        
    }
}
