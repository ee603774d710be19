/*
 * Request message for editing one holiday device group by Id, through property bindings sent over
 * PUT.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;
using ProtectorNet.WebServices.ModelBindingRules;
using ProtectorNet.WebServices.Validators;
using ProtectorNet.WebServices.DeviceHolidayGroupsService;
using ProtectorNet.WebServices.ModelBinder;
using ProtectorNet.WebServices.OActivity;
using ProtectorNet.WebServices;
using ProtectorNet.Db;
using System.Data.Entity;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    [Route(RestPaths.DeviceHolidayGroupsById, RestMethods.PUT)]
    [Route(RestPaths.DeviceHolidayGroupsByIdPerm, RestMethods.PUT)]
    public class UpdateDeviceHolidayGroups
    {
        /// <summary>
        /// An unknown, deleted or inaccessible Id gives a validation error on Id.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Property bindings that Put passes to ModelBinder.Bind; the setter is private.
        /// </summary>
        public List<PropertyBinding> Properties { get; private set; }
    }
}
