/*
 * Paged query request for holiday device groups, served by DeviceHolidayGroupsService.Get.
 */
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;

using ProtectorNet.Db;
using ServiceStack.ServiceInterface.ServiceModel;
using ProtectorNet.WebServices.Validators;
using ProtectorNet.WebServices.DeviceHolidayGroupsService;
using ProtectorNet.WebServices.ModelBindingRules;
using ProtectorNet.WebServices.ModelBinder;
using ProtectorNet.WebServices.OActivity;
using ProtectorNet.WebServices;
using System.Data.Entity;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    /// <summary>
    /// The second route is the ByPerm variant. Get uses request.Permission when it is set and falls
    /// back to Manage_Device_Holiday_Groups otherwise.
    /// </summary>
    [Route(RestPaths.QueryDeviceHolidayGroups, RestMethods.GET)]    
    [Route(RestPaths.QueryDeviceHolidayGroupsByPerm, RestMethods.GET)]
    public class QueryDeviceHolidayGroups : PermissionBasedGenericPagedRequest<HolidayIOGroup>
    {
        /// <summary>
        /// Hands View_Device_Holiday_Groups to the PermissionBasedGenericPagedRequest base
        /// constructor.
        /// </summary>
        public QueryDeviceHolidayGroups()
            : base(Permissions.View_Device_Holiday_Groups)
        {
        }
    }
}
