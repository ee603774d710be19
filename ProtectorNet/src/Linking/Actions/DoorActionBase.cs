/*
 * Base class for actions that target a single door. It adds a required, bindable DoorId parameter
 * that defaults to 0. It also provides an overridable lookup that passes the context and id to the
 * linking data manager resolved from the IOC container.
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
    [ActionCategory("Category_Door", false)]
    public abstract class DoorActionBase : ActionBase, IAction
    {
        [SupportsBinding]
        [Required]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        [ActionDescription("DoorActionBase_DoorId_Name", "DoorActionBase_DoorId_Description", false)]
        public PrimitiveActionVariable<int> DoorId { get; set; }

        public DoorActionBase(Dictionary<string, object> parameters)
            : base(parameters)
        {
            DoorId = new PrimitiveActionVariable<int>(0);
        }

        /// <summary>
        /// This method is virtual so that a derived action can replace how the door is found. The
        /// base version resolves ILinkingDataManager on every call and awaits its FindDoor result.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindDoor(IActionContext context, int doorId)
        {
            return await IOC.Resolve<ILinkingDataManager>(true).FindDoor(context, doorId);
        }
    }
}
