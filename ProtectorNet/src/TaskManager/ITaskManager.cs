/*
 * Schedules tasks for a time of day, or from a start time, on chosen weekdays in a given time
 * zone, repeating at an interval. It also cancels them by id, by handle, by task type or by
 * status.
 */
using System;

namespace ProtectorNet.TaskManager
{
    interface ITaskManager : IAppComponent
    {
        /// <summary>
        /// Each Schedule returns a handle carrying the task's id, status and next run time. In the
        /// overloads that take a string id, that id is the kind Cancel(string) accepts.
        /// </summary>
        ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        void Cancel(string id);
        void Cancel(ITaskManagerHandle handle);
        void CancelAll(TaskType taskType);
        void CancelAll(ExecutionStatus executionStatus);
    }
}
