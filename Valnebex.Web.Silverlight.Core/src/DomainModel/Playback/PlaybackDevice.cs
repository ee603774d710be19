/*
 * Abstract base for playback devices. It holds identity (name, site, Uri, assistant name),
 * connection state and playback state: speed, pause flag, initial time and last frame time. Like
 * LiveDevice, each instance draws a unique ContextId at construction. Equality accepts either a
 * matching Uri or a matching name and site pair. PlaybackSpeed, IsPaused and LastFrameTime apply
 * their values through callbacks posted to Execute.Instance.PostToUiThread, while the other
 * setters assign and notify on the calling thread.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    public abstract class PlaybackDevice : System.ComponentModel.NotifyPropertyChangedBase
    {
        #region Constructor

        public PlaybackDevice()
        {
            // Runs for every instance, deserialized ones included. The id stays in
            // ContextIdManager's issued list for as long as that singleton lives.
            _contextId = ContextIdManager.Instance.GenerateContextId();
        }

        #endregion Constructor
        
        #region Overrides
        
        public override bool Equals( object obj )
        {

            PlaybackDevice playbackDevice = obj as PlaybackDevice;
            if ( playbackDevice == null )
            {
                return false;
            }

            if ( playbackDevice.Uri.Equals( this.Uri ) )
            {
                return true;
            }

            // The fallback when the Uris differ. For example, Name "Cam1" and SiteName "North" on
            // both objects make them equal even with different Uris.
            if ( playbackDevice.Name.Equals( this.Name ) &&
                playbackDevice.SiteName.Equals( this.SiteName ) )
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // A constant hash stays consistent with an Equals that can match on different fields.
            // A hash built from Uri or Name could split devices that Equals treats as equal.
            return 0;
        }
        
        #endregion Overrides

        #region Variables

        private ulong _contextId;
        private ConnectionState _connectionState = ConnectionState.Disconnected;
        private string _name = string.Empty;
        private string _siteName = string.Empty;
        private string _assistantName=string.Empty;
        private string _uri = string.Empty;
        /// <summary>
        /// Defaults are Forward1 speed and paused, with InitTime set to the construction time and
        /// no last frame time.
        /// </summary>
        private PlaybackSpeedEnum _playbackSpeed = PlaybackSpeedEnum.Forward1;
        private bool _isPaused = true;
        private DateTime _initTime = DateTime.Now;
        private DateTime? _lastFrameTime = null;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Context id is used for device<->client bind.
        /// </summary>
        public ulong ContextId
        {
            get
            {
                return _contextId;
            }
        }

        public PlaybackSpeedEnum PlaybackSpeed
        {
            get { return _playbackSpeed; }
            set
            {
                // The check reads the current field while the assignment is posted. If the
                // callback is deferred, two different values set quickly can both pass and then
                // apply in posting order.
                if ( _playbackSpeed != value )
                {
                    Execute.Instance.PostToUiThread(
                        ( obj ) =>
                        {
                            _playbackSpeed = value;
                            OnPropertyChanged( "PlaybackSpeed" );
                        },
                        null );
                }
            }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                // Has no equality check, so each set posts a notification even when the pause
                // state is unchanged.
                Execute.Instance.PostToUiThread( ( obj ) =>
                {
                    _isPaused = value;
                    OnPropertyChanged( "IsPaused" );
                }, null );
            }
        }

        [XmlAttribute]
        public ConnectionState ConnectionState 
        {
            get { return _connectionState; }
            set 
            {
                _connectionState = value;
                OnPropertyChanged("ConnectionState");
            }
        }

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged( "Name" );
            }
        }

        [XmlAttribute]
        public string SiteName
        {
            get { return _siteName; }
            set
            {
                _siteName = value;
                OnPropertyChanged( "SiteName" );
            }
        }
        /// <summary>
        /// Under XmlSerializer, public read-write properties without XmlAttribute, such as this
        /// one, InitTime, PlaybackSpeed and IsPaused, are handled as child elements.
        /// </summary>
        public string AssistantName
        {
            get 
            {
                return _assistantName;
            }
            set
            {
                _assistantName = value;
                OnPropertyChanged( "AssistantName" );
            }   
        }

        [XmlAttribute]
        public string Uri
        {
            get { return _uri; }
            set
            {
                _uri = value;
                OnPropertyChanged( "Uri" );
            }
        }

        public DateTime InitTime
        {
            get { return _initTime; }
            // Assigned and notified on the calling thread, unlike the posted playback setters.
            set
            {
                _initTime = value;
                OnPropertyChanged( "InitTime" );
            }
        }
        
        public DateTime? LastFrameTime
        {
            set
            {
                // The value and its notification both run in the posted callback. If the post is
                // deferred, a read right after the set can return the old time.
                Execute.Instance.PostToUiThread( obj =>
                {
                    _lastFrameTime = value;
                    OnPropertyChanged( "LastFrameTime" );
                }, null );
            }
            get
            {
                return _lastFrameTime;
            }
        }

        #endregion Properties
    }
}
