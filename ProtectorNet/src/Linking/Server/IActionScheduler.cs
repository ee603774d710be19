using System.Threading.Tasks;

namespace ProtectorNet.Linking.Server
{
    /// <summary>
    /// A class that is capable of scheduling IActions.
    /// </summary>
    public interface IActionScheduler
    {
        /// <summary>
        /// Marks the time in which the ExecutionEngine should be started. If the operation
        /// is already started, then this won't do anything.
        /// </summary>
        void Start();

        /// <summary>
        /// Marks the time in which the ExecutionEngine should be stopped. If the operation
        /// is already stopped, then this won't do anything.
        /// </summary>
        void Stop();

        /// <summary>
        /// Schedule an action plan to be executed with the given context.
        /// </summary>
        Task ScheduleAction(ITenantConfig tenant, IExecutableActionPlan actionPlan, IActionContext context);

        /// <summary>
        /// Schedule an action to be executed with the given context.
        /// </summary>
        Task ScheduleAction(ITenantConfig tenant, IExecutableAction action, IActionContext context);
    }
}
