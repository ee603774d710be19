/*
 * Runs executable actions from three bounded in-memory queues: one for cheap actions, one for
 * expensive actions and one for long-running actions. Each queue is drained by its own
 * long-running task, which runs at most a configured number of actions at once. ScheduleAction
 * picks a queue by the action's Expense. The consumer then executes the action with an optional
 * timeout, logs the outcome to the action context and stores the result there. After that it feeds
 * the Then, Fail and Always follow-ups back through ScheduleAction, so a chain advances one queued
 * step at a time. Start must precede processing, and Stop ends intake until the next Start.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Linking.Util;
using log4net;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Server
{
    public class ActionScheduler : IActionScheduler
    {
        private readonly ILog log = LogManager.GetLogger(typeof(ActionScheduler));
        private bool isRunning = false;

        /// <summary>
        /// Per-queue limits on actions executing at once; the constructor always replaces these
        /// initial values with a configured or processor-based value.
        /// </summary>
        private int MaxConcurrentExpensiveExecutions = 4;
        private int MaxConcurrentCheapExecutions = 16;
        private int MaxConcurrentLongRunningExecutions = 100;
        /// <summary>
        /// App setting keys read once in the constructor; a missing or non-integer value falls back
        /// to a multiple of Environment.ProcessorCount.
        /// </summary>
        const string ExpensiveActionsConfigurationKey = "MaxExpensiveActions";
        const string CheapActionsConfigurationKey = "MaxCheapActions";
        const string LongRunningActionsConfigurationKey = "MaxLongRunning";

        /// <summary>
        /// Bound for each queue. Once a queue holds this many waiting actions, TryAdd fails at once
        /// and ScheduleAction drops the action after logging an error.
        /// </summary>
        const int MaxExpensiveQueueDepth = 10000;
        const int MaxCheapQueueDepth = 10000;
        const int MaxLongRunningActionsDepth = 10000;

        /// <summary>
        /// Shared by all three consumer loops through their ParallelOptions; cancelling it in Stop
        /// makes each Parallel.ForEach stop taking items.
        /// </summary>
        private System.Threading.CancellationTokenSource cancelTokenSource = new System.Threading.CancellationTokenSource();
        BlockingCollection<ActionWrapper> CheapActionQueue = new BlockingCollection<ActionWrapper>(MaxCheapQueueDepth);
        BlockingCollection<ActionWrapper> ExpensiveActionQueue = new BlockingCollection<ActionWrapper>(MaxExpensiveQueueDepth);
        BlockingCollection<ActionWrapper> LongRunningActionQueue = new BlockingCollection<ActionWrapper>(MaxLongRunningActionsDepth);

        /// <summary>
        /// Pairs an action with the context it runs in, so the consumer can log against the
        /// context's plan and hand the same context to follow-up actions.
        /// </summary>
        private class ActionWrapper
        {
            public IActionContext Context { get; set; }
            public IExecutableAction Action { get; set; }
        }


        public ActionScheduler()
        {
            var expensiveSetting = ConfigurationManager.AppSettings[ExpensiveActionsConfigurationKey];
            var cheapSetting = ConfigurationManager.AppSettings[CheapActionsConfigurationKey];
            var longRunningSetting= ConfigurationManager.AppSettings[LongRunningActionsConfigurationKey];

            int expensiveConcurrency;
            int cheapConcurrency;
            int longRunningConcurrency;
            // Example on an 8-processor machine with no settings: expensive 16, cheap 32,
            // long-running 120.
            if (expensiveSetting == null || !Int32.TryParse(expensiveSetting, out expensiveConcurrency))
            {
                expensiveConcurrency = Environment.ProcessorCount *2;
            }
            if (cheapSetting == null || !Int32.TryParse(cheapSetting, out cheapConcurrency))
            {
                cheapConcurrency = Environment.ProcessorCount* 4;
            }
            if (longRunningSetting == null || !Int32.TryParse(longRunningSetting, out longRunningConcurrency))
            {
               longRunningConcurrency = Environment.ProcessorCount * 15;
            }

            MaxConcurrentCheapExecutions = cheapConcurrency;
            MaxConcurrentExpensiveExecutions = expensiveConcurrency;
            MaxConcurrentLongRunningExecutions = longRunningConcurrency;
        }


        public void Start()
        {

            log.InfoFormat("Attempting to start Action Scheduler");
            if (isRunning)
            {
                log.ErrorFormat("Action Scheduler already running");
                return;
            }
            // After a Stop the queues are completed and the token cancelled, so new ones are
            // made before the loops start again.
            if (cancelTokenSource.IsCancellationRequested)
            {
                cancelTokenSource = new System.Threading.CancellationTokenSource();
                CheapActionQueue = new BlockingCollection<ActionWrapper>(MaxCheapQueueDepth);
                ExpensiveActionQueue = new BlockingCollection<ActionWrapper>(MaxExpensiveQueueDepth);
                LongRunningActionQueue = new BlockingCollection<ActionWrapper>(MaxLongRunningActionsDepth);
            }
            isRunning = true;
            log.InfoFormat("Action Scheduler started. Max Expensive Executions {0}, Max Cheap Executions {1}, Long Running Executions {2}", this.MaxConcurrentExpensiveExecutions, this.MaxConcurrentCheapExecutions, this.MaxConcurrentLongRunningExecutions);

            //start the processing tasks
            Task.Factory.StartNew((i) =>
            {
                // The lambda reads the fields when the task runs, so it uses the token and queue
                // made in this Start call. The token passed to StartNew lands in the state
                // argument i, which the body never reads, so cancellation reaches the loop only
                // through these options.
                var po = new ParallelOptions
                {
                    CancellationToken = cancelTokenSource.Token,
                    MaxDegreeOfParallelism = MaxConcurrentCheapExecutions
                };
                // Occupies this dedicated LongRunning thread for as long as the queue is being
                // consumed.
                StartProcessing(CheapActionQueue, po);
            }, cancelTokenSource.Token, TaskCreationOptions.LongRunning);

            //start the processing tasks
            Task.Factory.StartNew((i) =>
            {
                // Same shape as the cheap loop, bounded by the expensive limit.
                var po = new ParallelOptions
                {
                    CancellationToken = cancelTokenSource.Token,
                    MaxDegreeOfParallelism = MaxConcurrentExpensiveExecutions
                };
                StartProcessing(ExpensiveActionQueue, po);
            }, cancelTokenSource.Token, TaskCreationOptions.LongRunning);

            //start the processing tasks
            Task.Factory.StartNew((i) =>
            {
                // Same shape again, bounded by the long-running limit.
                var po = new ParallelOptions
                {
                    CancellationToken = cancelTokenSource.Token,
                    MaxDegreeOfParallelism = MaxConcurrentLongRunningExecutions
                };
                StartProcessing(LongRunningActionQueue, po);
            }, cancelTokenSource.Token, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Does not wait for running actions. CompleteAdding lets each consuming enumerable end
        /// once its queue drains, while the cancel makes Parallel.ForEach stop starting new items,
        /// so actions still queued may be left unrun.
        /// </summary>
        public void Stop()
        {
            log.InfoFormat("Stopping Action Scheduler");
            CheapActionQueue.CompleteAdding();
            ExpensiveActionQueue.CompleteAdding();
            LongRunningActionQueue.CompleteAdding();
            // Completed queues cannot be reused; a later Start makes new ones, and actions
            // scheduled in between are not queued.
            cancelTokenSource.Cancel(false);
            // Cleared so that a later Start passes its running check and rebuilds the queues.
            isRunning = false;
        }

        /// <summary>
        /// Logs the plan as started before anything runs, then queues only the plan's starting
        /// action; the rest of the plan is reached through that action's Then, Fail and Always
        /// links.
        /// </summary>
        public async Task ScheduleAction(ITenantConfig tenant, IExecutableActionPlan actionPlan, IActionContext context)
        {
            log.InfoFormat("Scheduling action plan {0}", actionPlan.Name);
            //simply log the action plan as started
            await IActionContextLoggingHelpers.LogStartActionPlan(context);
            await ScheduleAction(tenant, actionPlan.StartingAction, context);
        }

        /// <summary>
        /// Routes by Expense: High goes to the expensive queue, LongRunning to the long-running
        /// queue, and every other value to the cheap queue. Nothing runs here. The returned task is
        /// already complete with false whether or not the action was queued, so callers cannot tell
        /// that an action was dropped.
        /// </summary>
        public Task ScheduleAction(ITenantConfig tenant, IExecutableAction action, IActionContext context)
        {
            log.InfoFormat("Scheduling action {0} action cost is {1}", action.ActionType, action.Expense);
            if (action.Expense == ActionExpense.High)
            {
                //store in expensive queue;
                if (!TryQueue(ExpensiveActionQueue, new ActionWrapper { Action = action, Context = context }))
                {
                    log.ErrorFormat("Failed to add action to queue. This generally indicates the maximum number of actions has been queued");
                }
            }
            else if (action.Expense == ActionExpense.LongRunning)
            {
                if (!TryQueue(LongRunningActionQueue, new ActionWrapper { Action = action, Context = context }))
                {
                    log.ErrorFormat("Failed to add action to queue. This generally indicates the maximum number of actions has been queued");
                }
            }
            else
            {
                //store in cheap queue
                if (!TryQueue(CheapActionQueue, new ActionWrapper { Action = action, Context = context }))
                {
                    log.ErrorFormat("Failed to add action to queue. This generally indicates the maximum number of actions has been queued");
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Consumes the queue until it is completed and empty or the options' token is cancelled.
        /// NoBuffering makes each worker take one item at a time, so items are not held in
        /// per-worker chunks while other workers sit idle.
        /// </summary>
        private void StartProcessing(BlockingCollection<ActionWrapper> queue, ParallelOptions pOptions)
        {
            Parallel.ForEach(Partitioner.Create(queue.GetConsumingEnumerable(), EnumerablePartitionerOptions.NoBuffering),
                pOptions, actionWrapper =>
                {
                    // This try logs anything escaping the action handling, since an exception
                    // leaving a Parallel.ForEach body would end the whole loop for this queue.
                    try
                    {
                        // GetResult blocks the worker until the async body has finished, including
                        // its logging and follow-up scheduling. MaxDegreeOfParallelism therefore
                        // limits actions in flight, not just their synchronous start.
                        Task.Run(async () =>
                {
                    var action = actionWrapper.Action;
                    log.DebugFormat("Processing Action From Queue of type {0}", action.ActionType);
                    // Timeout is in seconds; for example, 30 becomes 30000 ms. An action without
                    // timeout support, or with a value of zero or less, gets no time limit and
                    // takes the plain await branch.
                    int timeout = (action.UnderlyingAction.SupportsTimeout) ? action.UnderlyingAction.Timeout*1000 : 0;
                    await actionWrapper.Context.LogActionStarted(actionWrapper.Context.Plan, action);
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();
                    // ExecuteAction is async, so an exception thrown by the action, even
                    // synchronously, comes back as a faulted task and is caught where it is
                    // awaited below.
                    Task<ActionResult> actionTask = ExecuteAction(action, actionWrapper.Context);
                    ActionResult result = null;
                    if (timeout > 0)
                    {
                        // Races the action against a delay; the delay is not cancelled when the
                        // action wins.
                        Task t = await Task.WhenAny(actionTask, Task.Delay(timeout));
                        if (t == actionTask)
                        {
                            try
                            {
                                result = await actionTask;
                                sw.Stop();
                                long timeTaken = sw.ElapsedMilliseconds;
                                if (result.IsSuccessful)
                                {
                                    await actionWrapper.Context.LogActionSuccess(actionWrapper.Context.Plan, action, timeTaken);
                                    // Stores the action's result in the shared context so that
                                    // later actions in the chain can read it.
                                    actionWrapper.Context.SetLastResult(result.Result);
                                }
                                else
                                {
                                    //filter silent events to prevent logging generic bad address formats, etc (doesn't go
                                    //   to the user anyway)
                                    if (!result.ErrorIsSilent || (actionWrapper.Context.Logging == LogLevel.Debug))
                                    {
                                        await actionWrapper.Context.LogActionFailed(actionWrapper.Context.Plan, action, timeTaken,result.ErrorResult.Message);
                                    }
                                    // A failed result still records its Result value, whereas an
                                    // exception or a timeout clears the last result to null.
                                    actionWrapper.Context.SetLastResult(result.Result);
                                }
                            }
                            catch (Exception ex)
                            {
                                sw.Stop();
                                long timeTaken = sw.ElapsedMilliseconds;
                                await actionWrapper.Context.LogActionFailed(actionWrapper.Context.Plan, action, timeTaken, ex.Message);
                                log.Error(ex);
                                result = ActionResult.Error(ex);
                                actionWrapper.Context.SetLastResult(null);
                            }
                        }
                        else
                        {
                            // The timed-out action task is not cancelled, and nothing here awaits
                            // it again; the action is recorded as an error with a null last
                            // result.
                            sw.Stop();
                            long timeTaken = sw.ElapsedMilliseconds;
                            await actionWrapper.Context.LogActionFailed(actionWrapper.Context.Plan, action, timeTaken, "Timeout Exceeded");
                            result=ActionResult.Error("Timeout Exceeded");
                            actionWrapper.Context.SetLastResult(null);
                        }
                    }
                    else
                    {
                        try
                        {
                            result = await actionTask;
                            sw.Stop();
                            long timeTaken = sw.ElapsedMilliseconds;
                            if (result.IsSuccessful)
                            {
                                await actionWrapper.Context.LogActionSuccess(actionWrapper.Context.Plan, action, timeTaken);
                                actionWrapper.Context.SetLastResult(result.Result);
                            }
                            else
                            {
                                if (!result.ErrorIsSilent || (actionWrapper.Context.Logging == LogLevel.Debug))
                                {
                                    await actionWrapper.Context.LogActionFailed(actionWrapper.Context.Plan, action, timeTaken,result.ErrorResult.Message);
                                }

                                actionWrapper.Context.SetLastResult(result.Result);
                            }
                        }
                        catch (Exception ex)
                        {
                            sw.Stop();
                            int timeTaken = (int)(sw.ElapsedTicks / System.TimeSpan.TicksPerMillisecond);
                            await actionWrapper.Context.LogActionFailed(actionWrapper.Context.Plan, action, timeTaken, ex.Message);
                            log.Error(ex);
                            result = ActionResult.Error(ex);
                            actionWrapper.Context.SetLastResult(null);
                        }
                    }

                    //handle then/fail/always
                    if (result.IsSuccessful)
                    {
                        // Then is followed only when the underlying action supports success; a
                        // successful action never schedules Fail.
                        if (action.Then != null && action.UnderlyingAction.SupportsSuccess)
                        {
                            // A single result keeps the current context for the next action.
                            if (!result.HasBranches)
                            {
                                await this.ScheduleAction(actionWrapper.Context.Tenant, action.Then, actionWrapper.Context);
                            }
                            else
                            {
                                //the results are a collection of branches, recursively branch and call this on the last result action
                                var branches = ActionTreeHelper.CloneFromLastResultCollection(action.Then, actionWrapper.Context,
                                    result.Branches.ToArray());
                                //schedule all new branches
                                foreach (var branch in branches)
                                {
                                    // Each pair supplies a context in Item1 and the action to run
                                    // in Item2, so each branch is scheduled with the context
                                    // returned by the helper rather than this action's context.
                                    await this.ScheduleAction(actionWrapper.Context.Tenant, branch.Item2, branch.Item1);
                                }
                            }
                        }
                    }
                    else if (action.Fail != null && action.UnderlyingAction.SupportsFail)
                    {
                        // Fail is scheduled for any unsuccessful outcome, including exceptions and
                        // timeouts, when the underlying action supports it.
                        await this.ScheduleAction(actionWrapper.Context.Tenant, action.Fail, actionWrapper.Context);
                    }

                    // Always is scheduled after success or failure, whatever the underlying action
                    // supports. Like the other follow-ups, it is queued by its own Expense and may
                    // be dropped if that queue is full or completed.
                    if (action.Always != null)
                    {
                        await this.ScheduleAction(actionWrapper.Context.Tenant, action.Always, actionWrapper.Context);
                    }
                }).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                });
        }

        private async Task<ActionResult> ExecuteAction(IExecutableAction action, IActionContext context)
        {
            return await action.Action(context);
        }

        /// <summary>
        /// Maps a full queue (TryAdd returns false) and a queue already completed by Stop (TryAdd
        /// throws InvalidOperationException) to the same false, so ScheduleAction has one failure
        /// path.
        /// </summary>
        private static bool TryQueue(BlockingCollection<ActionWrapper> queue, ActionWrapper wrapper)
        {
            try
            {
                return queue.TryAdd(wrapper);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
