/*
 * Request message for soft-deleting one holiday device group by Id over either DELETE route.
 */
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.WebServices.Validators;
using ProtectorNet.WebServices.DeviceHolidayGroupsService;
using ProtectorNet.WebServices.ModelBinder;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    [Route(RestPaths.DeviceHolidayGroupsById, RestMethods.DELETE)]
    [Route(RestPaths.DeviceHolidayGroupsByIdPerm, RestMethods.DELETE)]
    public class DeleteDeviceHolidayGroups
    {
        /// <summary>
        /// Group Id; an unknown, deleted or inaccessible Id yields a validation error on Id.
        /// </summary>
        public int Id { get; set; }
    }
}
