/*
 * Paged list request; the constructor passes Manage_Output_Holiday_TimeZones to the base, and the
 * ByPrivilege route lets the path supply the Permission the service filters by.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
   // ReSharper disable once InconsistentNaming
   [Route("/api/OutputHolidayTimeZones", HttpMethods.Get)]
   [Route("/api/OutputHolidayTimeZones/ByPrivilege/{Permission}", HttpMethods.Get)]
   public class QueryOutputHolidayTimeZones : PermissionBasedGenericPagedRequest<HolidayOutputGroupTimeZone>
   {
        public QueryOutputHolidayTimeZones()
            : base(Permissions.Manage_Output_Holiday_TimeZones)
        {
        }
   }
}
