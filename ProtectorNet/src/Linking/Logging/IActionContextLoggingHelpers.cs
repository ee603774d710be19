using ProtectorNet.Db;
using ProtectorNet.Notifications;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Logging
{
    /// <summary>
    /// A set of helper methods for message generation
    /// </summary>
    public static class IActionContextLoggingHelpers
    {
        /// <summary>
        /// Logging Manager
        /// </summary>
        private static ILinkingLoggingManager loggingManager = IOC.R<ILinkingLoggingManager>(true);

        /// <summary>
        /// Log that the action plan is starting
        /// </summary>
        /// <param name="context"></param>
        public static async Task LogStartActionPlan(this IActionContext context)
        {
            // Every helper here forwards to one logging manager resolved once when the class is
            // first used, so all action plans share the same level filtering and message
            // truncation.
            await loggingManager.ActionPlanStarted(context);
        }

        /// <summary>
        /// Log that the action plan is stopping.
        /// </summary>
        /// <param name="context"></param>
        public static async Task LogEndActionPlan(this IActionContext context)
        {
            await loggingManager.ActionPlanFinished(context);
        }

        /// <summary>
        /// Logs a debug message
        /// </summary>
        /// <param name="context">Our action context</param>
        /// <param name="message">The message</param>
        public static async Task LogDebug(this IActionContext context, string message)
        {
            await loggingManager.MessageDebug(context, message);
        }

        /// <summary>
        /// Logs an information message
        /// </summary>
        /// <param name="context">Our action context</param>
        /// <param name="message">The message</param>
        public static async Task LogInfo(this IActionContext context, string message)
        {
            await loggingManager.MessageInfo(context, message); 
        }

        /// <summary>
        /// Logs an error
        /// </summary>
        /// <param name="context"></param>
        /// <param name="message"></param>
        public static async Task LogError(this IActionContext context, string message)
        {
            await loggingManager.MessageError(context, message);
        }

        /// <summary>
        /// Logs that an Action has started on an Action Plan
        /// </summary>
        /// <param name="context">The Action Context</param>
        /// <param name="actionPlan">The Action Plan</param>
        /// <param name="action">The Action</param>
        public static async Task LogActionStarted(this IActionContext context, IExecutableActionPlan actionPlan, IExecutableAction action)
        {
            // Only the last dot-separated segment of the action type is logged, so a type printing
            // as "A.B.OpenDoor" appears as "OpenDoor".
            await loggingManager.MessageDebug(context, String.Format(LinkingMessages.ActionPlanActionStart, actionPlan.Name, action.ActionType.ToString().Split('.').Last()));
        }

        /// <summary>
        /// Logs that an Action has finished on an Action Plan
        /// </summary>
        /// <param name="context">The Action Context</param>
        /// <param name="actionPlan">The Action Plan</param>
        /// <param name="action">The Action</param>
        /// <param name="timeTaken">The time the action took in ms</param>
        public static async Task LogActionSuccess(this IActionContext context, IExecutableActionPlan actionPlan, IExecutableAction action, long timeTaken)
        {
            // The format string places timeTaken at {1} but shows the action at {2}, so argument
            // order here must match the resource placeholders, not the sentence order.
            await loggingManager.MessageDebug(context, String.Format(LinkingMessages.ActionPlanActionSuccessEnd, actionPlan.Name, action.ActionType.ToString().Split('.').Last(), timeTaken));
        }

        /// <summary>
        /// Logs that an Action has failed on an Action Plan
        /// </summary>
        /// <param name="context">The Action Context</param>
        /// <param name="actionPlan">The Action Plan</param>
        /// <param name="action">The Action</param>
        /// <param name="timeTaken">The time the action took in ms</param>
        /// <param name="reason">The reason for the failure</param>
        public static async Task LogActionFailed(this IActionContext context, IExecutableActionPlan actionPlan, IExecutableAction action, long timeTaken, string reason)
        {
            // Failures go through MessageError, which ignores the plan's logging level, so a
            // failed action is reported even when logging is None.
            await loggingManager.MessageError(context, String.Format(LinkingMessages.ActionPlanActionFailEnd, actionPlan.Name, action.ActionType.ToString().Split('.').Last(), timeTaken, reason));
        }
    }
}
