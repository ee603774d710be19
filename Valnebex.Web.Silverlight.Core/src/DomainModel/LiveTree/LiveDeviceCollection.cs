/*
 * An observable list of LiveDevice objects whose XML root element, when serialized on its own, is
 * named Devices with no namespace.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    [XmlRoot( "Devices", Namespace = "" )]
    public class LiveDeviceCollection : ObservableCollection< LiveDevice >
    {
    }
}
