using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    /// <summary>
    /// A singleton that manages a queue of activators and activates them one at a time
    /// </summary>
    public sealed class ActivatorsManager
    {
        private ActivatorsManager()
        {
            _activatorsQueue = new Queue<Activator>();
        }

        /// <summary>
        /// Retrieves the instance of the asctivators manager
        /// </summary>
        public static ActivatorsManager Instance
        {
            get
            {
                // lock the type of the ActivatorsManager and prevent
                // other threads from initializing this object
                lock (typeof(ActivatorsManager))
                {
                    // Has an instance already been created?
                    if (s_Instance == null)
                    {
                        s_Instance = new ActivatorsManager();
                    }
                    return s_Instance;
                }
            }
        }

        /// <summary>
        /// Adds an activator to the queue 
        /// </summary>
        /// <remarks>
        /// Only one activator is active at any given time. Until it is complete pending activators
        /// will be queued by this manager
        /// </remarks>
        public void AddActivator(Activator activator)
        {
            // The queue and the pending activator are guarded together by this lock; both must
            // only change under it.
            lock (this)
            {
                _activatorsQueue.Enqueue(activator);

                // Get notified when the activator has finished activatin
                activator.Activated += OnActivatorActivated;

                // While another activator is running, the new one just waits in the queue.
                if (_pendingActivator != null)
                {
                    return;
                }

                _pendingActivator = _activatorsQueue.Dequeue();
                // Activate runs under the lock; an activator that completes synchronously posts to
                // the UI thread, so the lock is not re-entered here.
                _pendingActivator.Activate();
            }
        }

        /// <summary>
        /// Handles completion of activation from the current activator
        /// </summary>
        /// <param name="bResult"></param>
        private void OnActivatorActivated(bool bResult)
        {
            // Completion can arrive on any thread; starting the next activator is marshalled to
            // the UI thread so Activate always runs there after the first.
            Execute.Instance.PostToUiThread(OnPostActivatorActivated, bResult);
        }

        /// <summary>
        /// Handles activation completion in the UI Thread
        /// </summary>
        /// <param name="obj"></param>
        private void OnPostActivatorActivated(object obj)
        {
            lock (this)
            {
                // The pending slot is cleared before dequeuing so that AddActivator starts the
                // next one directly if the queue is empty.
                _pendingActivator = null;
                // Start a new activation operation
                if (_activatorsQueue.Count > 0)
                {
                    _pendingActivator = _activatorsQueue.Dequeue();
                    _pendingActivator.Activate();
                }
            }
        }

        #region Instance Variables
        private Queue<Activator> _activatorsQueue;
        #endregion

        #region Properties
        private Activator _pendingActivator;
        #endregion

        #region Constants
        private static ActivatorsManager s_Instance = null;
        #endregion
    }
}
