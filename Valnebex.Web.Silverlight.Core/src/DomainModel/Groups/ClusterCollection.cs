/*
 * An observable list of Cluster objects with no behavior of its own.
 */
using System.Collections.ObjectModel;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Groups
{
    public class ClusterCollection : ObservableCollection< Cluster >
    {
    }
}
