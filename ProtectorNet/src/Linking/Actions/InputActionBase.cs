/*
 * Base class for actions that act on one input point. It adds a required, bindable InputId
 * parameter with a default of 0. An overridable helper resolves the input through the linking data
 * manager from the IOC container.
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
    [ActionCategory("Category_IO", false)]
    public abstract class InputActionBase : ActionBase, IAction
    {
        [SupportsBinding]
        [Required]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        [ActionDescription("InputActionBase_InputId_Name", "InputActionBase_InputId_Description", false)]
        public PrimitiveActionVariable<int> InputId { get; set; }

        public InputActionBase(Dictionary<string, object> parameters)
            : base(parameters)
        {
            InputId = new PrimitiveActionVariable<int>(0);
        }

        /// <summary>
        /// The InputId argument hides the property of the same name, so the value passed in is what
        /// gets looked up. The method is virtual and can be replaced in a derived class.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindInput(IActionContext context, int InputId)
        {
            return await IOC.Resolve<ILinkingDataManager>(true).FindInput(context, InputId);
        }
    }
}
