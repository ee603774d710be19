/*
 * Serializes PTZ commands so that at most one request to PtzService is outstanding at a time. A
 * lazily created singleton subscribes to PtzService.PerformPtzActionCompleted.
 * RequestPerformPtzAction enqueues a command and tries to send it, and each completion event
 * clears the waiting flag and sends the next queued command. The queue and the waiting flag are
 * the shared state, guarded by a lock on the instance. Destroy unsubscribes the handler and drops
 * the singleton, and the next Instance access builds a fresh one with an empty queue.
 */
using System;
using System.Collections.Generic;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.PTZ;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;

namespace Valnebex.Web.Silverlight.Core.Services.PtzCameraManagement
{
    public class PtzCameraManagementService
    {
        #region Public members

        public static PtzCameraManagementService Instance
        {
            get
            {
                // Locking the type object here and in Destroy keeps creation and teardown from
                // interleaving.
                lock (typeof(PtzCameraManagementService))
                {
                    if (s_Instance == null)
                    {
                        s_Instance = new PtzCameraManagementService();
                    }

                    return s_Instance;
                }
            }
        }

        public static void Destroy()
        {
            lock (typeof(PtzCameraManagementService))
            {
                if (s_Instance != null)
                {
                    s_Instance.Terminate();
                    s_Instance = null;
                }
            }
        }

        public void RequestPerformPtzAction(ulong nCameraContext, PtzCommandEnum eCommand, ulong nParam1, ulong nParam2)
        {
            lock (this)
            {
                PtzCommand command = new PtzCommand
                                         {
                                             CameraContext = nCameraContext,
                                             Command = eCommand,
                                             Param1 = nParam1,
                                             Param2 = nParam2
                                         };

                // StopAll discards every pending command so the stop goes out next. For example,
                // with Pan in flight and Tilt queued, a StopAll leaves only StopAll in the queue,
                // and it is sent when Pan's reply arrives. The command already in flight is not
                // cancelled.
                if (eCommand == PtzCommandEnum.StopAll)
                {
                    this._commandsQueue.Clear();
                }

                this._commandsQueue.Enqueue(command);
                // The command is sent at once if nothing is outstanding; otherwise it waits for
                // the completion handler.
                this.ProccessCommandsQueue();
            }
        }

        #endregion

        #region Private members

        class PtzCommand
        {
            public ulong CameraContext { get; set; }

            public PtzCommandEnum Command { get; set; }

            public ulong Param1 { get; set; }

            public ulong Param2 { get; set; }
        }

        private Queue<PtzCommand> _commandsQueue;
        /// <summary>
        /// Set from the moment a command is sent until PtzService reports a reply; while it is set,
        /// new commands only queue.
        /// </summary>
        private bool _bIsWaitingForPreviousRequest;
        private static PtzCameraManagementService s_Instance;

        private PtzCameraManagementService()
        {
            this._commandsQueue = new Queue<PtzCommand>();
            PtzService.PerformPtzActionCompleted += new EventHandler(this.PtzService_PerformPtzActionCompleted);
        }

        private void Terminate()
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler that the constructor added.
            PtzService.PerformPtzActionCompleted -= new EventHandler(this.PtzService_PerformPtzActionCompleted);
        }

        private void PtzService_PerformPtzActionCompleted(object sender, EventArgs e)
        {
            lock (this)
            {
                this._bIsWaitingForPreviousRequest = false;
                // Clearing the flag first lets ProccessCommandsQueue send the next command, which
                // keeps the chain running until the queue is empty.
                this.ProccessCommandsQueue();
            }
        }

        private void ProccessCommandsQueue()
        {
            // Monitor locks are re-entrant, so taking this lock again from callers that already
            // hold it does not block.
            lock (this)
            {
                if (this._bIsWaitingForPreviousRequest)
                {

                    return;
                }

                if (this._commandsQueue.Count == 0)
                {
                    return;
                }

                PtzCommand command = this._commandsQueue.Dequeue();
                PtzService.RequestPerformPtzAction(command.CameraContext, command.Command, command.Param1, command.Param2);
                // Because the lock is held, a completion handler on another thread cannot clear
                // the flag until this assignment is done.
                this._bIsWaitingForPreviousRequest = true;
            }
        }
        #endregion
    }
}
