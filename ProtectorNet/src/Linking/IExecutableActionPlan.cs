using System;
using System.Collections.Generic;

namespace ProtectorNet.Linking
{
    /// <summary>
    /// Executable version of an action plan.
    /// </summary>
    public interface IExecutableActionPlan
    {
        /// <summary>
        /// Identity and ownership of the compiled plan; CustomerId and PartitionId scope its
        /// execution.
        /// </summary>
        int Id { get; }
        string Name { get; }
        int CustomerId { get; }
        int PartitionId { get; }

        /// <summary>
        /// An entry point for an action plan to begin execution.
        /// </summary>
        IExecutableAction StartingAction { get; }

        /// <summary>
        /// A collection of default variable values that should be used if no overriding
        /// values are provided when the action plan is scheduled.
        /// </summary>
        Dictionary<string, Object> InitialVariables { get; set; }
    }
}
