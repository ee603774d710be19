/*
 * ServiceStack plugin whose registration adds a ValdiationFilter request filter to the host's
 * request pipeline.
 */
using ServiceStack.Html;
using ServiceStack.WebHost.Endpoints;
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices
{
    public class AttributeValidationPlugin : IPlugin
    {
        public void Register(IAppHost appHost)
        {
            ValdiationFilter filter = new ValdiationFilter();
            // One filter instance is created per registration and shared by every request it
            // handles.
            appHost.RequestFilters.Add(filter.RequestFilter);
        }
    }
}
