/*
 * One page of results, with the total record count, the ordering applied and a ServiceStack
 * ResponseStatus.
 */
using System.Collections.Generic;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    public interface IPagedResultSet<T>
    {
        int TotalRecords { get; set; }
        List<T> Results { get; set; }
        string OrderedBy { get; set; }
        ResponseStatus ResponseStatus { get; set; }
    }
}
