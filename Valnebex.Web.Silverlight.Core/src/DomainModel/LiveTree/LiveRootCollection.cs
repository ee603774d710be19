/*
 * An observable list of LiveRoot nodes with no behavior of its own.
 */
using System.Collections.ObjectModel;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    public class LiveRootCollection : ObservableCollection< LiveRoot >
    {
    }
}
