/*
 * Holds an ordered set of panel commands that run together, keyed by insertion index from 0.
 * Adding a command attaches the group's handlers to that command's complete, failed and successful
 * events. MarkExecutionStarted must be called before MarkExecutionCompleted. Once execution starts
 * no more commands can be added, and neither flag is ever cleared. RequireSuccessToContinue is
 * fixed when the group is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ProtectorNet.CommServer
{
    public partial class CommandGroup : ICommandGroup, IDisposable
    {
        public event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;
        public event EventHandler<CommandCompleteEventArgs> CommandComplete;
        public event EventHandler<CommandFailedEventArgs2> CommandFailed;

        /// <summary>
        /// Group-level event, separate from the three per-command events.
        /// </summary>
        public event EventHandler<CommmandGroupCompletedEventArgs> Completed;
        public string GroupIdentifier
        {
            get;
            private set;
        }

        public uint PanelId { get; private set; }
        /// <summary>
        /// Keys are 0, 1, 2 and so on, in the order commands were added, so iterating the
        /// SortedList visits them in that order.
        /// </summary>
        public SortedList<int, ICommand> Commands
        {
            get;
            private set;
        }

        public bool RequireSuccessToContinue
        {
            get;
            private set;
        }

        public bool ExecutionStarted
        {
            get;
            private set;
        }

        public bool ExecutionCompleted
        {
            get;
            private set;
        }


        /// <summary>
        /// Guards Commands and the two execution flags.
        /// </summary>
        private object commandsLockObj = new object();

        /// <summary>
        /// requiresSuccess defaults to true. The commands go through AddCommand in argument order,
        /// so they get keys 0, 1, 2 and the group's handlers attached.
        /// </summary>
        public CommandGroup(bool requiresSuccess = true, params ICommand[] commands)//support the syntax CommandGroup newgroup( new cmd1(), new cmd2(),new cmd3())
        {
            Commands = new SortedList<int, ICommand>();
            RequireSuccessToContinue = requiresSuccess;
            foreach (var c in commands)
            {
                AddCommand(c);
            }

        }

        /// <summary>
        /// Add a command to the command group, the command will be executed
        /// and potentially multiple commands may be executed prior to gathering a response
        /// </summary>
        /// <param name="command">A command object that will later be executed</param>
        public void AddCommand(ICommand command)
        {
            // A completed group has always started, since MarkExecutionCompleted requires it, so
            // the started check alone would also reject this case.
            if (ExecutionCompleted)
            {
                throw new InvalidOperationException("Commands Cannot be added until after execution has completed");
            }

            if (ExecutionStarted)
            {
                throw new InvalidOperationException("Commands Cannot be added after execution has started");
            }

            lock (commandsLockObj)
            {
                // Count is read under the lock, so two concurrent adds cannot take the same key;
                // SortedList.Add would throw on a duplicate.
                int index = Commands.Count;
                command.CommandComplete += Command_CommandComplete;
                command.CommandFailed += Command_CommandFailed;
                command.CommandSuccessful += Command_CommandSuccessful;
                Commands.Add(index, command);
            }
        }

        /// <summary>
        /// A second call throws, so only one caller can start the group.
        /// </summary>
        public void MarkExecutionStarted()
        {
            lock (commandsLockObj)
            {
                if (ExecutionStarted)
                    throw new InvalidOperationException("Execution Already Started");

                ExecutionStarted = true;//cant add commands to this group any longer
            }
        }

        /// <summary>
        /// Needs a prior MarkExecutionStarted. Calling it again after completion does not throw.
        /// </summary>
        public void MarkExecutionCompleted()
        {
            lock (commandsLockObj)
            {
                if (!ExecutionStarted)
                    throw new InvalidOperationException("Execution Completed Before Started");

                ExecutionCompleted = true;//group execution completed
            }
        }

        /// <summary>
        /// Clears only the group's own four events. The handlers AddCommand attached to member
        /// commands stay attached.
        /// </summary>
        public void Dispose()
        {
            RemoveHandlerFromEvent(CommandComplete);
            RemoveHandlerFromEvent(CommandFailed);
            RemoveHandlerFromEvent(CommandSuccessful);
            RemoveHandlerFromEvent(Completed);
            CommandComplete = null;
            CommandFailed = null;
            CommandSuccessful = null;
            Completed = null;
        }

        private void RemoveHandlerFromEvent<T>(EventHandler<T> eventObj) where T : EventArgs
        {
            if (eventObj != null)
            {
                foreach (var d in eventObj.GetInvocationList())
                {
                    eventObj -= (EventHandler<T>)d;
                }
            }
        }
    }
}
