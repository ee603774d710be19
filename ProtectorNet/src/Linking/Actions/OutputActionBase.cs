/*
 * Base class for actions that act on one output point. It adds a required, bindable OutputId
 * parameter initialised to 0. An overridable helper passes context and id to the linking data
 * manager resolved from the IOC container.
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
    public abstract class OutputActionBase : ActionBase, IAction
    {
        [SupportsBinding]
        [Required]
        [ParameterPriority(1)]
        [UIHints("foreignkey")]
        [ActionDescription("OutputActionBase_Output_Name", "OutputActionBase_Output_Description", false)]
        public PrimitiveActionVariable<int> OutputId { get; set; }

        public OutputActionBase(Dictionary<string, object> parameters)
            : base(parameters)
        {
            OutputId = new PrimitiveActionVariable<int>(0);
        }

        /// <summary>
        /// The method is virtual so that the lookup can be replaced. Its OutputId argument shadows
        /// the property, so callers must pass the id they want looked up.
        /// </summary>
        protected virtual async Task<DeviceAssociationInfo> FindOutput(IActionContext context, int OutputId)
        {
            return await IOC.Resolve<ILinkingDataManager>(true).FindOutput(context, OutputId);
        }
    }
}
