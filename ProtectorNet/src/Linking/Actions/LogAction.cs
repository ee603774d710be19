/*
 * Writes one message through the linking logging manager at a chosen level. Level and Message are
 * both bindable and are resolved against the context when the action runs. The level picks which
 * logging method is awaited. The action always reports success, which matches SupportsFail being
 * false.
 */
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_General")]
    [ActionDescription("Log_Name", nameof(ProtectorNet.Resources.LinkingResources.Log_Description))]
    public class LogAction : ActionBase
    {
        /// <summary>
        /// Resolved once for each action instance, when the instance is created, and not on every
        /// run.
        /// </summary>
        private ILinkingLoggingManager loggingManager = IOC.R<ILinkingLoggingManager>();

        [SupportsBinding]
        [ParameterPriority(1)]
        [DefaultValue(LogLevel.Info)]
        [ActionDescription("Log_Level_Name", nameof(ProtectorNet.Resources.LinkingResources.Log_Level_Description))]
        public PrimitiveActionVariable<LogLevel> Level { get { return level; } }
        /// <summary>
        /// Info is the fallback when no level is bound or given.
        /// </summary>
        private readonly PrimitiveActionVariable<LogLevel> level = new PrimitiveActionVariable<LogLevel>(LogLevel.Info);

        [Required]
        [SupportsBinding]
        [ParameterPriority(2)]
        [UIHints("textarea")]
        [ActionDescription("Log_Message_Name", nameof(ProtectorNet.Resources.LinkingResources.Log_Message_Description))]
        [ActionPlaceHolder(nameof(ProtectorNet.Resources.LinkingResources.Log_Message_PlaceHolder))]
        public StringActionVariable Message { get { return message; } }
        /// <summary>
        /// Starts as null. Message is marked Required, so ValidateParameters is run before the
        /// value is read.
        /// </summary>
        private readonly StringActionVariable message = new StringActionVariable(null);

        public override bool SupportsFail { get { return false; } }

        public override ActionExpense Expense { get { return ActionExpense.High; } }

        public override bool SupportsTimeout { get { return false; } }

        public LogAction(Dictionary<string, object> parameters)
        {
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                ValidateParameters(context);
                // This local hides the field of the same name, but the value comes through the
                // Message property anyway.
                string message = Message.GetValue(context);
                // A level that none of the cases below matches logs nothing and still falls
                // through to success.
                switch (Level.GetValue(context))
                {
                    case LogLevel.Debug:
                        await loggingManager.MessageDebug(context, message);
                        break;
                    case LogLevel.Error:
                        await loggingManager.MessageError(context, message);
                        break;
                    case LogLevel.Success:
                        await loggingManager.MessageSuccess(context, message);
                        break;
                    case LogLevel.Info:
                        await loggingManager.MessageInfo(context, message);
                        break;
                }
                // Success is returned even when nothing was logged. A failure thrown by the
                // logging calls is not caught here.
                return ActionResult.Success();
            };
        }
    }
}
