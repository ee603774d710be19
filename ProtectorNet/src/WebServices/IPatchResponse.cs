/*
 * The reply to a patch: the record Id, a Changes count and a ServiceStack ResponseStatus.
 */
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices
{
    public interface IPatchResponse
    {
        int Id { get; set; }
        int Changes { get; set; }
        ResponseStatus ResponseStatus { get; set; }
    }
}
