/*
 * Abstract base for devices in the live tree, bindable through PropertyChanged and serialized with
 * XML attributes. Each instance draws a unique id from ContextIdManager when constructed, so two
 * devices with the same Uri still have different ContextId values. Equality depends on Uri alone.
 * The display text is built from SecondaryID, the site name and the name.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    public abstract class LiveDevice : System.ComponentModel.NotifyPropertyChangedBase
    {
        #region Constructor

        public LiveDevice()
        {
            // Runs for every subclass and for each deserialized object, since XmlSerializer calls
            // the parameterless constructor. Ids are never returned to the manager.
            _contextId = ContextIdManager.Instance.GenerateContextId(); 
        }

        #endregion Constructor

        #region Overrides
        
        public override bool Equals( object obj )
        {

            LiveDevice liveDevice = obj as LiveDevice;
            if ( liveDevice == null )
            {
                return false;
            }

            // Ordinal string comparison of Uri only. Name, site and ContextId play no part, so two
            // objects with the same address are equal.
            if ( liveDevice.Uri.Equals( this.Uri ) )
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            // Example: SecondaryID "07" and Name "Gate" give "07 - Gate", and an empty SecondaryID
            // gives just "Gate". With DisplayFullName set, Name already includes the site, giving
            // "07 - North - Gate".
            if ( string.IsNullOrEmpty( this.SecondaryID ) )
            {
                return Name;
            }

            return string.Format("{0} - {1}", SecondaryID, Name);
        }

        public override int GetHashCode()
        {
            // A constant hash agrees with the Uri-only Equals. All devices share one hash bucket
            // in dictionaries and sets.
            return 0;
        }
        
        #endregion Overrides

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

        [XmlAttribute]
        public String SecondaryID
        {
            set 
            { 
                _secondaryId = value;
                OnPropertyChanged("SecondaryID");
            }
            get
            {
                return _secondaryId;
            }
        }

        [XmlAttribute]
        public ConnectionState ConnectionState
        {
            get 
            { 
                return _connectionState; 
            }
            set 
            { 
                _connectionState = value;
                OnPropertyChanged("ConnectionState");
            }
        }

        [XmlAttribute]
        public String Name
        {
            get 
            {
                // Computed on every read. With the flag set, site "North" and name "Gate" read
                // back as "North - Gate" while _name stays "Gate". Serialization also reads the
                // combined text.
                if ( _displayFullName )
                {
                    return string.Format("{0} - {1}", this._siteName, this._name);
                }

                return _name; 
            }
            set 
            { 
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [XmlAttribute]
        public String SiteName
        {
            get 
            { 
                return _siteName; 
            }
            set 
            { 
                _siteName = value;
                OnPropertyChanged("SiteName");
            }
        }

        [XmlAttribute]
        public string Uri
        {
            get 
            { 
                return _uri; 
            }
            set 
            { 
                _uri = value;
                OnPropertyChanged("Uri");
            }
        }

        /// <summary>
        /// Display full name of the device - site name left to the name
        /// </summary>
        public bool DisplayFullName
        {
            get { return _displayFullName; }
            // Changing this raises no PropertyChanged, neither for itself nor for Name.
            set { _displayFullName = value; }
        }

        public DateTime? LastFrameTime
        {
            set
            {
                // The value and its notification are applied in a callback posted through
                // Execute.Instance.PostToUiThread, not on the calling thread.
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
        
        #region Variables

        private ulong _contextId;
        private bool _displayFullName;
        private string _uri = string.Empty;
        private string _name = string.Empty;
        private string _siteName = string.Empty;
        private string _secondaryId = string.Empty;
        /// <summary>
        /// Remains null until the first frame time has been posted.
        /// </summary>
        private DateTime? _lastFrameTime = null;

        /// <summary>
        /// Devices start Disconnected until ConnectionState is set or deserialized.
        /// </summary>
        private ConnectionState _connectionState = ConnectionState.Disconnected;

        #endregion Variables
    }
}
