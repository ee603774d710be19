/*
 * Request message for reading one holiday device group by Id over either GET route.
 */
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;
using ProtectorNet.WebServices.Validators;
using ProtectorNet.WebServices.DeviceHolidayGroupsService;
using ProtectorNet.WebServices.ModelBindingRules;
using ProtectorNet.WebServices.ModelBinder;
using ProtectorNet.WebServices.OActivity;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    [Route(RestPaths.DeviceHolidayGroupsById, RestMethods.GET)]
    [Route(RestPaths.DeviceHolidayGroupsByIdPerm, RestMethods.GET)]
    public class FindDeviceHolidayGroups
    {
        /// <summary>
        /// Group Id. Find answers with a validation error on Id when no live group that the caller
        /// may manage has this Id.
        /// </summary>
        public int Id { get; set; }
    }
}
