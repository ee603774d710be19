/*
 * Base class for actions that target a single floor. It adds a required, bindable FloorId
 * parameter that starts at 0. Derived classes find the floor record through an overridable helper
 * that calls the linking data manager from the IOC container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using ProtectorNet.Db;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Floor", false)]
    public abstract class FloorActionBase : ActionBase, IAction
    {
        [SupportsBinding]
        [Required]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        [ActionDescription("FloorActionBase_FloorId_Name", "FloorActionBase_FloorId_Description", false)]
        public PrimitiveActionVariable<int> FloorId { get; set; }

        public FloorActionBase(Dictionary<string, object> parameters)
            : base(parameters)
        {
            FloorId = new PrimitiveActionVariable<int>(0);
        }

        /// <summary>
        /// The lookup is virtual, so derived actions can change it. The parameter here shadows the
        /// FloorId property, which means the value passed in is used rather than the property.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindFloor(IActionContext context, int FloorId)
        {
            return await IOC.Resolve<ILinkingDataManager>(true).FindFloor(context, FloorId);
        }
    }
}
