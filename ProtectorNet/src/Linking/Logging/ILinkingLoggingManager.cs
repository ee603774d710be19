/*
 * Declares logging for action plan runs. It covers start and finish from an action context, a plan
 * found invalid for a tenant with a message, and messages at debug, success, info and error
 * levels.
 */
using System;
using System.Threading.Tasks;
using log4net;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Notifications;

namespace ProtectorNet.Linking.Logging
{
    public interface ILinkingLoggingManager
    {
        Task ActionPlanStarted(IActionContext context);
        Task ActionPlanFinished(IActionContext context);
        Task ActionPlanInvalid(ITenantConfig tenant, ActionPlan invalidPlan, String message);

        Task MessageDebug(IActionContext context, String message);
        Task MessageSuccess(IActionContext context, String message);
        Task MessageInfo(IActionContext context, String message);
        Task MessageError(IActionContext context, String message);
    }
}
