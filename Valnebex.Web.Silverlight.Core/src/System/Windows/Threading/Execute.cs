using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// Runs callbacks on the UI thread. Init captures the dispatcher of the thread that calls it
    /// first (the UI thread, from the view models' constructors).
    /// </summary>
    public class Execute
    {
        private static readonly Execute _instance = new Execute();

        public static Execute Instance
        {
            get { return _instance; }
        }

        public static Dispatcher UIDispatcher { get; private set; }

        public static void Init()
        {
            if (UIDispatcher == null)
            {
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        /// <summary>
        /// Queues the callback on the UI thread and returns at once.
        /// </summary>
        public void PostToUiThread(SendOrPostCallback callback, object state)
        {
            UIDispatcher.BeginInvoke(callback, state);
        }

        /// <summary>
        /// Runs the callback on the UI thread and waits for it; on the UI thread itself it runs at once.
        /// </summary>
        public void SendToUiThread(SendOrPostCallback callback, object state)
        {
            if (UIDispatcher.CheckAccess())
            {
                callback(state);
            }
            else
            {
                UIDispatcher.Invoke(callback, state);
            }
        }
    }
}
