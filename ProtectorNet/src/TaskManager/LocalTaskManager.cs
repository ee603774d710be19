/*
 * Keeps an in-memory registry of timer-driven jobs, keyed by string id, that can be scheduled,
 * cancelled one at a time or in bulk, and purged while the manager runs. Start must come first:
 * while IsRunning is false, Schedule, Cancel and CancelAll only log a warning, and Schedule
 * returns null. Each job is a private TaskMangerHandle that asks NextOccurenceCalculator for its
 * next run time, arms a one-shot Timer for that delay, and re-arms it after each repeating run.
 * The manager and its handles share the status rules in SetStatus, where Cancelled is final and
 * stops the handle's timer. An hourly cleanup timer removes handles that have finished or been
 * cancelled.
 */
#pragma warning disable 1591

using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using ServiceStack.Net30.Collections.Concurrent;
using ProtectorNet.Resources;


namespace ProtectorNet.TaskManager
{
    /// <summary>
    /// The running flag gates every public operation except Start, Stop and the property getters.
    /// </summary>
    internal class LocalTaskManager : ITaskManager, IAppComponent
    {
        /// <summary>
        /// This single static logger is also used by the nested handle class for its scheduling
        /// debug lines and for exceptions thrown by jobs.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(LocalTaskManager));

        public string Description { get { return WardenResource.ComponentTaskManager; } }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Created in Start and disposed and nulled in Stop, so it exists only while the manager
        /// runs.
        /// </summary>
        private Timer cleanupTimer;

        /// <summary>
        /// Holds each live handle under its Id. An id maps to only one handle at a time, which is
        /// how Schedule detects duplicates.
        /// </summary>
        private ConcurrentDictionary<string, ITaskManagerHandle> storage = new ConcurrentDictionary<string, ITaskManagerHandle>();

        public LocalTaskManager()
        {
        }

        /// <summary>
        /// Bulk cancel by type. Every entry is taken out, but only a handle whose TaskType exactly
        /// equals a flag set in taskType is cancelled; the rest are put back. For example, with
        /// taskType Linking, a Linking handle is cancelled and a System handle is reinserted. A
        /// handle whose TaskType combines both flags matches neither equality test, so it is
        /// reinserted.
        /// </summary>
        public void CancelAll(TaskType taskType)
        {
            if (!IsRunning)
            {
                log.Warn("CancelAll ignored as TaskManager is not running");
                return;
            }

            var keys = storage.Keys;

            foreach(var key in keys)
            {
                ITaskManagerHandle handle;

                // TryRemove fails if another thread already took this key out, and that entry is
                // then skipped.
                if (storage.TryRemove(key, out handle))
                {
                    if (taskType.HasFlag(TaskType.Linking) && handle.TaskType == TaskType.Linking)
                    {
                        ((TaskMangerHandle) handle).SetStatus(ExecutionStatus.Cancelled);
                    }
                    else if (taskType.HasFlag(TaskType.System) && handle.TaskType == TaskType.System)
                    {
                        ((TaskMangerHandle) handle).SetStatus(ExecutionStatus.Cancelled);
                    }
                    else
                    {
                        // Puts the untouched handle back. If a different handle was added under
                        // the same id while this one was out, GetOrAdd keeps that other handle
                        // instead.
                        storage.GetOrAdd(handle.Id, handle);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the same remove-then-decide pass as the TaskType overload, but tests the current
        /// Status. For example, passing Waiting cancels jobs that are between runs, while a job
        /// whose Status is Executing is reinserted.
        /// </summary>
        public void CancelAll(ExecutionStatus executionStatus)
        {
            if (!IsRunning)
            {
                log.Warn("CancelAll ignored as TaskManager is not running");
                return;
            }

            var keys = storage.Keys;

            foreach(var key in keys)
            {
                ITaskManagerHandle handle;

                if (storage.TryRemove(key, out handle))
                {
                    if (executionStatus == handle.Status)
                    {
                        ((TaskMangerHandle) handle).SetStatus(ExecutionStatus.Cancelled);                    
                    }
                    else
                    {
                        storage.GetOrAdd(handle.Id, handle);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry by the handle's Id and, only if an entry was found, cancels the handle
        /// object that was passed in.
        /// </summary>
        public void Cancel(ITaskManagerHandle handle)
        {
            if (!IsRunning)
            {
                log.Warn("Cancel ignored as TaskManager is not running");
                return;
            }

            ITaskManagerHandle removed;

            if (storage.TryRemove(handle.Id, out removed))
            {
                ((TaskMangerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
            }
        }

        /// <summary>
        /// The cast assumes every stored handle is a TaskMangerHandle, which holds because only
        /// Schedule and the reinsertion in CancelAll add to storage.
        /// </summary>
        public void Cancel(string id)
        {
            if (!IsRunning)
            {
                log.Warn("Cancel ignored as TaskManager is not running");
                return;
            }

            ITaskManagerHandle removed;

            if (storage.TryRemove(id, out removed))
            {
                ((TaskMangerHandle)removed).SetStatus(ExecutionStatus.Cancelled);
            }
        }


        /// <summary>
        /// Assigns a fresh GUID string as the id, so in practice it cannot clash with an existing
        /// entry.
        /// </summary>
        public ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
        {
            return Schedule(Guid.NewGuid().ToString(), tz, dow, hour, minute, repeatInterval, taskType, execFunction);
        }

        public ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
        {
            return Schedule(Guid.NewGuid().ToString(), tz, dow, startTime, repeatInterval, taskType, execFunction);
        }

        /// <summary>
        /// The handle arms its timer inside its constructor, before it is registered, so a rejected
        /// duplicate must be cancelled or it would still run.
        /// </summary>
        public ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
        {
            if (!IsRunning)
            {
                log.Warn("Schedule ignored as TaskManager is not running");
                return null;
            }

            var handle = new TaskMangerHandle(id, tz, dow, hour, minute, repeatInterval, taskType, execFunction);

            // When the id is already taken, GetOrAdd returns the stored handle. Any result other
            // than the new handle therefore means a duplicate id.
            if (storage.GetOrAdd(handle.Id, handle) != handle)
            {
                handle.SetStatus(ExecutionStatus.Cancelled);
                // The caller gets an exception rather than a handle, and the existing handle under
                // that id stays scheduled.
                throw new Exception("Handle with id " + id + " not found");
            }

            return handle;
        }

        /// <summary>
        /// Same register-or-reject sequence as the hour/minute overload; here the handle
        /// constructor derives the time of day from startTime.
        /// </summary>
        public ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
        {
            if (!IsRunning)
            {
                log.Warn("Schedule ignored as TaskManager is not running");
                return null;
            }

            var handle = new TaskMangerHandle(id, tz, dow, startTime, repeatInterval, taskType, execFunction);

            if (storage.GetOrAdd(handle.Id, handle) != handle)
            {
                handle.SetStatus(ExecutionStatus.Cancelled);
                throw new Exception("Handle with id " + id + " not found");
            }

            return handle;
        }

        /// <summary>
        /// A second Start only warns. The returned task is already completed, so awaiting it waits
        /// on no work.
        /// </summary>
        public Task Start()
        {
            if (IsRunning)
            {
                log.Warn("Start ignored as TaskManager is already running");
                return Task.FromResult(false);
            }

            log.Info("Starting Task Manager");

            IsRunning = true;

            // Purge pass that removes handles which have finished a one-shot run or were
            // cancelled. Setting Cancelled on a removed handle stops and disposes its timer and
            // also relabels an Executed handle as Cancelled.
            TimerCallback tcb = state =>
            {
                foreach(var keyValuePair in storage)
                {
                    if (keyValuePair.Value.Status == ExecutionStatus.Executed || keyValuePair.Value.Status == ExecutionStatus.Cancelled)
                    {
                        ITaskManagerHandle removed;

                        if (storage.TryRemove(keyValuePair.Key, out removed))
                        {
                            ((TaskMangerHandle) removed).SetStatus(ExecutionStatus.Cancelled);
                        }
                    }
                }
            };

            // The first purge runs 60 minutes after Start and then every 3,600,000 ms, so finished
            // handles can stay in storage for up to about an hour.
            cleanupTimer = new Timer(tcb, null, (int)TimeSpan.FromMinutes(60).TotalMilliseconds, (int)TimeSpan.FromMinutes(60).TotalMilliseconds);

            return Task.FromResult(false);
        }

        /// <summary>
        /// Clears the running flag and then releases the cleanup timer. Any Dispose failure is
        /// swallowed so Stop always completes.
        /// </summary>
        public Task Stop()
        {
            if (!IsRunning)
            {
                log.Warn("Stop ignored as TaskManager is not running");
                return Task.FromResult(false);
            }

            log.Info("Stopping Task Manager");

            IsRunning = false;

            CancelAll(TaskType.Linking | TaskType.System);

            try
            {
                cleanupTimer.Dispose();
            }
            catch 
            {   
            }

            cleanupTimer = null;

            return Task.FromResult(false);
        }

        /// <summary>
        /// One scheduled job. It computes its first due time, owns a one-shot Timer, and re-arms
        /// the timer after each run until it is cancelled, or stops after a single run when the
        /// repeat interval is zero.
        /// </summary>
        private class TaskMangerHandle : ITaskManagerHandle
        {
            public string Id { get; private set; }
            public DateTime ScheduledOn { get; private set; }
            public DateTime WillExecuteOn { get; private set; }
            public TaskType TaskType { get; private set; }
            /// <summary>
            /// A repeating job moves Waiting → Executing → Waiting, and a one-shot job moves
            /// Waiting → Executing → Executed. Cancelled can follow any state and is final.
            /// </summary>
            public ExecutionStatus Status { get; private set; }
            public DayOfWeekMultiSelection DaysOfWeek { get; private set; }
           
            /// <summary>
            /// Stays null when the first occurrence comes back null. The job then never runs and
            /// remains Waiting.
            /// </summary>
            private Timer timer;

            /// <summary>
            /// Kept apart from Status so that a cancellation sticks even if a running job later
            /// reports Executing, Waiting or Executed.
            /// </summary>
            private bool isCancelled;
            private object statusLock = new object();

            /// <summary>
            /// All status writes take this lock, so a cancel cannot interleave with the job's own
            /// updates. Cancelled is recorded and halts the timer; once cancelled, any other status
            /// is ignored, so a job cancelled mid-run does not return to Waiting.
            /// </summary>
            public void SetStatus(ExecutionStatus status)
            {
                lock(statusLock)
                {
                    if (status == ExecutionStatus.Cancelled)
                    {
                        Status = status;
                        isCancelled = true;
                        if (timer != null)
                        {
                            // Stops further firings before the timer is disposed.
                            timer.Change(Timeout.Infinite, Timeout.Infinite);
                            timer.Dispose();
                        }
                    }

                    if (isCancelled)
                    {
                        return;
                    }
                    
                    Status = status;
                }
            }

            /// <summary>
            /// Turns startTime into a time of day in tz, expresses that time in UTC, and schedules
            /// from the resulting hour and minute.
            /// </summary>
            internal TaskMangerHandle(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan ts, TaskType taskType, Action<ITaskManagerHandle> executionFunction)
            {
                Id = id;
                DaysOfWeek = dow;
                TaskType = taskType;
                ScheduledOn = IOC.R<ITimeProvider>(true).UtcNow();
                Status = ExecutionStatus.Waiting;

                // A startTime with unspecified kind is treated as UTC.
                if(startTime.Kind == DateTimeKind.Unspecified)
                {
                    startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
                }

                // A Local startTime already holds the server's clock time, so only other kinds are
                // converted from UTC.
                if (startTime.Kind != DateTimeKind.Local)
                {
                    startTime = TimeZoneInfo.ConvertTimeFromUtc(startTime, TimeZoneInfo.Local);
                }

                // Takes today's date as seen in tz, so the time of day is attached to the calendar
                // day there.
                var nowLocalTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, tz);

                // Seconds are carried over here, but only the hour and minute reach the
                // calculator.
                var copyOfStartTime = new DateTime(nowLocalTime.Year, nowLocalTime.Month, nowLocalTime.Day, startTime.Hour, startTime.Minute, startTime.Second);

                // Example: on a server running on UTC with tz fixed at UTC+2, a startTime of 09:30
                // with Unspecified kind is read as 09:30 UTC and stays 09:30 locally. It becomes
                // today's 09:30 in tz, which converts to 07:30 UTC, giving hour 7 and minute 30.
                var hour = TimeZoneInfo.ConvertTimeToUtc(copyOfStartTime, tz).Hour;
                var minute = TimeZoneInfo.ConvertTimeToUtc(copyOfStartTime, tz).Minute;

                // The calculator receives tz together with the UTC-derived hour and minute. A null
                // result returns before any timer is created.
                var newTime = NextOccurenceCalculator.CalculateNextOccurence(tz, dow, hour, minute, ts);

                if (newTime == null)
                {
                    return;
                }

                // Milliseconds from the time provider's UtcNow to the next run. Example: a next
                // run at 10:00:00 UTC with the provider at 09:59:30 gives 30000.
                var nextOccurence = (long)(newTime.Value.ToUniversalTime() - IOC.R<ITimeProvider>(true).UtcNow()).TotalMilliseconds;

                // A due time in the past yields a negative delay, which Timer rejects for any
                // value other than -1. Clamping to 0 runs the job at once instead.
                if(nextOccurence < 0)
                {
                    nextOccurence = 0;
                }

                WillExecuteOn = IOC.R<ITimeProvider>(true).UtcNow().AddMilliseconds(nextOccurence);

                log.DebugFormat("Scheduled Task {0} Scheduled To Execute On {1}", id, WillExecuteOn);

                // The timer callback hands the work to a task so the timer thread is not held for
                // the job's duration. The handle itself is passed to the job.
                TimerCallback tcb = stateInfo =>
                {
                    Task.Factory.StartNew(() =>
                                              {
                                                  // Honours a cancel that lands after the timer fired
                                                  // but before this task starts.
                                                  if (Status == ExecutionStatus.Cancelled)
                                                  {
                                                      return;
                                                  }

                                                  SetStatus(ExecutionStatus.Executing);

                                                  try
                                                  {
                                                      executionFunction(this);
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      // Job exceptions are logged and swallowed, so a
                                                      // failing run still reaches the rescheduling below.
                                                      log.Error(ex);
                                                  }

                                                  // A zero interval marks a one-shot job. It ends as
                                                  // Executed and is removed by the next hourly purge.
                                                  if (ts == TimeSpan.Zero)
                                                  {
                                                      SetStatus(ExecutionStatus.Executed);
                                                      return;
                                                  }

                                                  SetStatus(ExecutionStatus.Waiting);

                                                  // Every later occurrence reuses the hour and minute
                                                  // computed at construction.
                                                  newTime = NextOccurenceCalculator.CalculateNextOccurence(tz, dow, hour, minute, ts);

                                                  if (newTime == null)
                                                  {
                                                      return;
                                                  }

                                                  nextOccurence = (long)(newTime.Value.ToUniversalTime() - IOC.R<ITimeProvider>(true).UtcNow()).TotalMilliseconds;

                                                  if (nextOccurence < 0)
                                                  {
                                                      nextOccurence = 0;
                                                  }

                                                  WillExecuteOn = IOC.R<ITimeProvider>(true).UtcNow().AddMilliseconds(nextOccurence);

                                                  log.DebugFormat("Scheduled Task {0} Scheduled To Execute On {1}", id, WillExecuteOn);

                                                  // A period of -1 keeps the timer one-shot. Each run
                                                  // arms only the next one after the job returns, so
                                                  // runs of the same job never overlap.
                                                  timer.Change(nextOccurence, -1);
                                              });
                 };

                timer = new Timer(
                    tcb,
                    this,
                    nextOccurence,
                    -1);
            }

            /// <summary>
            /// Passes hour and minute to the calculator unchanged, then follows the same delay,
            /// clamp and re-arm steps as the start-time form.
            /// </summary>
            internal TaskMangerHandle(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan ts, TaskType taskType, Action<ITaskManagerHandle> executionFunction)
            {
                Id = id;
                DaysOfWeek = dow;
                TaskType = taskType;
                ScheduledOn = IOC.R<ITimeProvider>(true).UtcNow();
                Status = ExecutionStatus.Waiting;

                var newTime = NextOccurenceCalculator.CalculateNextOccurence(tz, dow, hour, minute, ts);

                if (newTime == null)
                {
                    return;
                }

                var nextOccurence = (long)(newTime.Value.ToUniversalTime() - IOC.R<ITimeProvider>(true).UtcNow()).TotalMilliseconds;

                if(nextOccurence < 0)
                {
                    nextOccurence = 0;
                }

                WillExecuteOn = IOC.R<ITimeProvider>(true).UtcNow().AddMilliseconds(nextOccurence);

                log.DebugFormat("Scheduled Task {0} Scheduled To Execute On {1}", id, WillExecuteOn);

                TimerCallback tcb = stateInfo =>
                                        {
                                            Task.Factory.StartNew(() =>
                                                                      {
                                                                          if (Status == ExecutionStatus.Cancelled)
                                                                          {
                                                                              return;
                                                                          }

                                                                          SetStatus(ExecutionStatus.Executing);

                                                                          try
                                                                              {
                                                                                  executionFunction(this);
                                                                              }
                                                                              catch (Exception ex)
                                                                              {
                                                                                  log.Error(ex);
                                                                              }


                                                                           if (ts == TimeSpan.Zero)
                                                                           {
                                                                               SetStatus(ExecutionStatus.Executed);
                                                                               return;
                                                                           }

                                                                          SetStatus(ExecutionStatus.Waiting);

                                                                          newTime = NextOccurenceCalculator.CalculateNextOccurence(tz, dow, hour, minute, ts);

                                                                          if(newTime == null)
                                                                          {
                                                                              return;
                                                                          }

                                                                          nextOccurence = (long) (newTime.Value.ToUniversalTime() - IOC.R<ITimeProvider>(true).UtcNow()).TotalMilliseconds;

                                                                          if(nextOccurence < 0)
                                                                          {
                                                                              nextOccurence = 0;
                                                                          }

                                                                          WillExecuteOn = IOC.R<ITimeProvider>(true).UtcNow().AddMilliseconds(nextOccurence);

                                                                          log.DebugFormat("Scheduled Task {0} Scheduled To Execute On {1}", id, WillExecuteOn);

                                                                          timer.Change(nextOccurence, -1);

                                                                      });
                                        };

                // The timer is created last, so every field is set before the first callback. A
                // zero delay can fire the timer immediately.
                timer = new Timer(tcb, this, nextOccurence, -1);
            }
        }
    }
}
