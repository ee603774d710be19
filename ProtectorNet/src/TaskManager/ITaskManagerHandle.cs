/*
 * A read-only view of a scheduled task: when it was scheduled, when it will run, and its id, type,
 * status and weekdays.
 */
using System;

namespace ProtectorNet.TaskManager
{
    interface ITaskManagerHandle
    {
        DateTime ScheduledOn { get; }
        DateTime WillExecuteOn { get; }
        string Id { get; }
        TaskType TaskType { get; }
        ExecutionStatus Status { get; }
        DayOfWeekMultiSelection DaysOfWeek { get; }
    }
}
