/*
 * The paging, ordering and filter settings a list request carries; OrderBy is a string alongside a
 * list of OrderByDefinition entries.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebServices
{
    public interface IPagedRequest<T>
    {
        int PageNumber { get; set; }
        int PerPage { get; set; }
        string OrderBy { get; set; }
        List<OrderByDefinition> OrderByDefintion { get; set; }
        string Filter { get; set; }
    }
}
