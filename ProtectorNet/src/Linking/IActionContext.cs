using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Linking.Actions;
using System.Net;
using ProtectorNet.Db;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.Linking
{
    /// <summary>
    /// Provides a context to an ActionPlan which includes the result data of the last executed
    /// action, values for variables used inside the action plans and other information so that
    /// an action plan can be customizable.
    /// </summary>
    public interface IActionContext
    {
        /// <summary>
        /// Represents the current level of logging for the entire ActionPlan. If set to none, logging will not happen.
        /// If set to success, logging will happen for success, failure and debug items. If set to failure, logging will
        /// only happen for failure cases. If set to debug, all cases will be logged.
        /// </summary>
        LogLevel Logging { get; }

        /// <summary>
        /// A cookie container to be used for any HTTP requests.
        /// </summary>
        CookieContainer CommonContainer { get; }

        /// <summary>
        /// The variables that have been defined for an action plan.
        /// </summary>
        object GetTriggerVariable(string variableName);

        /// <summary>
        /// The tenant of the action plan if triggered by the server.
        /// </summary>
        ITenantConfig Tenant { get; }

        /// <summary>
        /// Clears out values inside the context.
        /// </summary>
        void Reset();

        /// <summary>
        /// Sets a value inside the session dictionary.
        /// </summary>
        void SetSessionVariable(string key, object obj);

        /// <summary>
        /// Retrieves a value from teh session dictionary.
        /// </summary>
        object GetSessionVariable(string key);

        /// <summary>
        /// Retrieves a value from teh session dictionary.
        /// </summary>
        T GetSessionVariable<T>(string key) where T : struct;

        /// <summary>
        /// Retrieves a value from last result dictionary.
        /// </summary>
        object GetLastResultVariable(string key);

        /// <summary>
        /// Retrieves a value from last result dictionary.
        /// </summary>
        T GetLastResultVariable<T>(string key) where T : struct;

        /// <summary>
        /// Potential result of an action
        /// </summary>
        void SetLastResult(IActionResult results);

        /// <summary>
        /// Produces a copy of the context with a different last result, so branches can run without
        /// sharing that value.
        /// </summary>
        IActionContext Clone(Object newLastResult);

        /// <summary>
        /// The plan being run under this context.
        /// </summary>
        IExecutableActionPlan Plan { get; }

        /// <summary>
        /// Partition the plan runs in, used to scope what actions can reach.
        /// </summary>
        int PartitionId { get; }

    }
}
