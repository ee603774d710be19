/*
 * View model for a logged-in session. It builds the live, playback and group tree roots, starts
 * the stream acknowledgement and event services for the session id, and registers itself with the
 * events manager. HandleNewAlarm and HandleServerDown post their work to the UI thread. There, a
 * new alarm is inserted at the top of the Alarms list, and the alarms toggle is highlighted while
 * the list is closed. Marking the server down tears down the event, stream and acknowledgement
 * services.
 */
using System;
using System.Linq;
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;
using Valnebex.Web.Silverlight.Core.DomainModel.Groups;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;
using Valnebex.Web.Silverlight.Core.Services.Alarms;
using Valnebex.Web.Silverlight.Core.Services.LiveTree;
using Valnebex.Web.Silverlight.Core.Presentation;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Streams;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.Actions;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using Valnebex.Web.Silverlight.Core.Services.Ack;
using System.Threading;

namespace Valnebex.Web.Silverlight.Core.AppModel
{
    [DataTemplate("MainViewTemplate")]
    public class MainViewModel : MasterViewModel, IEventHandler
    {
        private AlarmCollection _alarms = new AlarmCollection();
        private string _loggedInUser = string.Empty;
        private DateTime _sessionStartTime = DateTime.Now;
        private LiveRootCollection _liveRoot;
        private PlaybackRootCollection _playbackRoot;
        private ClusterCollection _clusterRoot;
        private bool _bIsServerDown = false;
        private bool _bIsAlarmsListOpen = false;

        public MainViewModel(string valnebex_id)
        {
            // Each tree starts with one item named Root; LiveRoot[0] below is this item.
            _liveRoot = new LiveRootCollection() { new LiveRoot() { Name = "Root" } };
            _playbackRoot = new PlaybackRootCollection() { new PlaybackRoot() { Name = "Root" } };
            _clusterRoot = new ClusterCollection() { new Cluster() { Name = "Root" } };

            // Set before the services start, since each call below takes SessionValnebexId.
            SessionValnebexId = valnebex_id;

            // Destroy is called before Instance, so the registered streams for this session are
            // loaded after any earlier service is torn down.
            StreamsAckManagementService.Destroy();
            StreamsAckManagementService.Instance.LoadRegisteredStreams(SessionValnebexId);

            // Events and Streams initialization
            EventsManager.Instance.Initialize(SessionValnebexId);
            EventsManager.Instance.Register(this);

            // The thread running the constructor is blocked for five seconds before the live sites
            // are requested.
            Thread.Sleep(5000); // We need to delay this operation.

            // Get the live view right away
            ExpandCollapseLiveRootAction action = new ExpandCollapseLiveRootAction();
            // Requests the site list for the live tree right away, passing the single root item
            // and the session id.
            action.LoadListOfSitesForRootItem(LiveRoot[0], this.SessionValnebexId);
        }

        ~MainViewModel()
        {

        }

        public AlarmCollection Alarms
        {
            get
            {
                return _alarms;
            }
        }

        public LiveRootCollection LiveRoot
        {
            get
            {
                return _liveRoot;
            }
        }

        public PlaybackRootCollection PlaybackRoot
        {
            get
            {
                return _playbackRoot;
            }
        }

        public ClusterCollection GroupsRoot
        {
            get
            {
                return _clusterRoot;
            }
        }

        public VideoSettings VideoSettings
        {
            get
            {
                return VideoSettings.Intance;
            }
        }

        public string LoggedInUserName
        {
            get
            {
                return _loggedInUser;
            }
            set
            {
                _loggedInUser = value;
                OnPropertyChanged("LoggedInUserName");
            }
        }

        /// <summary>
        /// Fixed at construction, since the field initializer runs when the model is created and
        /// there is no setter.
        /// </summary>
        public DateTime SessionStartTime
        {
            get
            {
                return _sessionStartTime;
            }
        }

        public bool IsServerDown
        {
            get
            {
                return _bIsServerDown;
            }
            set
            {
                // Only an actual change has an effect. Setting true stops the three services once;
                // setting false afterwards raises the notification but restarts nothing here.
                if (_bIsServerDown != value)
                {
                    _bIsServerDown = value;
                    if (_bIsServerDown)
                    {
                        EventsManager.Destroy();
                        StreamsManager.Destroy();
                        StreamsAckManagementService.Destroy();
                    }
                    OnPropertyChanged("IsServerDown");
                }
            }
        }

        public bool EnableDebugging
        {
            get
            {
                return false;
            }
        }

        public bool IsAlarmsListOpen
        {
            get
            {
                return _bIsAlarmsListOpen;
            }
            set
            {
                _bIsAlarmsListOpen = value;
                OnPropertyChanged("IsAlarmsListOpen");
            }
        }

        private void AlarmService_RequestAlarmsCompleted(object sender, RequestAlarmsAsyncEventArgs e)
        {
            // I'm using Execute.UIDispatcher by doing this, in case when we get the response to the thread which
            // is not a UI Thread.
            Execute.Instance.PostToUiThread((obj) =>
                {
                    // We have to use the new Alarm list, because requesting last 10 alarms from the Service, we won't get
                    // the current top alarms in the master view collection. (the newest ones we have received as the events)
                    foreach (Alarm a in e.Alarms)
                    {
                        // Inserting each alarm at index 0 reverses the reply order: alarms A, B, C
                        // end up as C, B, A above the alarms already listed.
                        _alarms.Insert(0, a);
                    }
                }, null);
        }

        public void HandleNewAlarm(Alarm alarm)
        {
            Execute.Instance.PostToUiThread((o) =>
                {
                    // The newest alarm goes to index 0, the same end used for replies to alarm
                    // requests.
                    Alarms.Insert(0, alarm);

                    if (!IsAlarmsListOpen)
                    {
                        // The toggle is found by searching down from the application's root visual
                        // for a control named alarmsToggle; if none is found, no state change
                        // happens.
                        Control alarmToggle = VisualHelpers.FindControlByName(Application.Current.RootVisual as FrameworkElement, "alarmsToggle");
                        if (alarmToggle != null)
                        {
                            VisualStateManager.GoToState(alarmToggle, "Highlighted", true);
                        }
                    }
                }, null);
        }

        public void HandleServerDown()
        {
            Execute.Instance.PostToUiThread((o) =>
                {
                    // Setting the property on the UI thread means the service teardown in its
                    // setter also runs there.
                    IsServerDown = true;
                }, null);
        }
    }
}
