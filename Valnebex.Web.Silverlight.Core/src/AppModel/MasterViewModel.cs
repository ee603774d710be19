using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Valnebex.Web.Silverlight.Core.Actions;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Presentation;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.AppModel
{
    /// <summary>
    /// Tracks pending operations and logged errors for one view. Operations are kept newest first.
    /// Errors form a stack with the newest on top, and duplicates are dropped.
    /// </summary>
    public class MasterViewModel : NotifyPropertyChangedBase
    {
        private class Operation
        {
            public object Requester { get; set; }
            public string Description { get; set; }
        }

        private bool _bHaveAnyErrors = false;
        private bool _bIsReady = true;
        private Stack<string> _errorsStack = new Stack<string>();
        private List<Operation> _opearationsList = new List<Operation>();
        private string _sCurrentOperation = string.Empty;
        private string _sCurrentErrorDescription = string.Empty;
        /// <summary>
        /// Stays "1" until a subclass assigns the real session id.
        /// </summary>
        private string _sessionValnebexId = "1";

        public MasterViewModel()
        {
            // Execute is initialised here, before any setter below posts through Execute.Instance.
            Execute.Init();
        }
        
        /// <summary>
        /// This is the description of currently executed operation.
        /// Setter is private, so the description can only be changed via AddOperation(...) and RemoveOperation(...) calls.
        /// </summary>
        public string CurrentOperation
        {
            get
            {
                return _sCurrentOperation;
            }
            private set
            {
                _sCurrentOperation = value;

                // The field changes at once, but the notification is posted to the UI thread. The
                // setter can therefore be called from any thread, and bindings see the value
                // slightly later.
                Execute.Instance.PostToUiThread((obj) =>
                {
                    OnPropertyChanged("CurrentOperation");
                }, null);
            }
        }

        /// <summary>
        /// This is the description of currently containded error.
        /// </summary>
        public string CurrentErrorDescription
        {
            get
            {
                return _sCurrentErrorDescription;
            }
            set
            {
                _sCurrentErrorDescription = value;

                Execute.Instance.PostToUiThread((obj) =>
                {
                    OnPropertyChanged("CurrentErrorDescription");
                }, null);
            }
        }

        /// <summary>
        /// This boolean property says if there are any errors LOGGED! If there are, the "CurrentErrorDescription" property
        /// will inform us about the error description.
        /// </summary>
        public bool HaveAnyErrors
        {
            get
            {
                return _bHaveAnyErrors;
            }
            set
            {
                _bHaveAnyErrors = value;

                Execute.Instance.PostToUiThread((obj) =>
                {
                    OnPropertyChanged("HaveAnyErrors");
                }, null);
            }
        }

        /// <summary>
        /// This boolean propery says if server is DONE with all requested operations
        /// and is ready to handle next request immediately. 
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _bIsReady;
            }
            private set
            {
                _bIsReady = value;

                Execute.Instance.PostToUiThread((obj) =>
                {
                    OnPropertyChanged("IsReady");
                }, null);
            }
        }

        public string SessionValnebexId
        {
            get
            {
                return _sessionValnebexId;
            }
            set
            {
                _sessionValnebexId = value;
                OnPropertyChanged("SessionValnebexId");
            }
        }

        public void AddOperation(object requester, string sOperationDescription)
        {
            // AddOperation, RemoveOperation, AddError and RemoveError all lock this instance, so
            // service callbacks on different threads do not interleave.
            lock (this)
            {
                Operation o = new Operation()
                {
                    Requester = requester,
                    Description = sOperationDescription
                };
                // The newest entry goes to index 0 and becomes the shown description. One
                // requester may hold several entries.
                _opearationsList.Insert(0, o);
                IsReady = false;
                CurrentOperation = sOperationDescription;
            }
        }

        public void RemoveOperation(object requester)
        {
            lock (this)
            {
                // Remove operation which have been finished right now.
                foreach (Operation operation in _opearationsList)
                {
                    // Only the newest entry of the requester is removed. For example, after adding
                    // A then B, removing A leaves [B] and shows B. An unknown requester leaves the
                    // list unchanged, but the description is still set again.
                    if (operation.Requester == requester)
                    {
                        // Removing inside the foreach is allowed only because the break follows
                        // immediately.
                        _opearationsList.Remove(operation);
                        break;
                    }
                }

                // If all operations are done, report that we are ready.
                if (_opearationsList.Count == 0)
                {                   
                    // An empty list means ready, and the "Done" text is shown.
                    IsReady = true;
                    CurrentOperation = LocalizationManager.Instance.LoadString("Done");
                }
                else
                {
                    // Otherwise, update description of current operation
                    // to be the latest one.
                    CurrentOperation = _opearationsList[0].Description;
                }
            }
        }

        public void AddError(string sErrorDescription)
        {
            lock (this)
            {
                // Check for equal error descriptions. We don't want to log two errors with the same description.
                foreach (string s in _errorsStack)
                {
                    // Matching uses exact string equality against every logged error, so a
                    // repeated failure shows once until it is removed.
                    if (s.Equals(sErrorDescription))
                    {
                        return;
                    }
                }

                _errorsStack.Push(sErrorDescription);
                CurrentErrorDescription = sErrorDescription;
                HaveAnyErrors = true;
            }
        }

        public void RemoveError()
        {
            lock (this)
            {
                string sCurrentDescription = string.Empty;

                // Popping an empty stack would throw. With no errors, the call only resets the
                // flag and the description.
                if (_errorsStack.Count > 0)
                {
                    _errorsStack.Pop();
                }

                // If there are still some errors logged, just show up the latest one.
                if (_errorsStack.Count > 0)
                {
                    sCurrentDescription = _errorsStack.Peek();
                }
                // After a pop, the previous error is shown again. For example, with X then Y
                // logged, one call shows X, and a second call clears to empty with HaveAnyErrors
                // false.
                HaveAnyErrors = _errorsStack.Count > 0;
                CurrentErrorDescription = sCurrentDescription;
            }
        }
    }
}
