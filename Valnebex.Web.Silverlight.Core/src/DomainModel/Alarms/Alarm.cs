/*
 * A bindable alarm record that serializes every property as an XML attribute. Every setter raises
 * PropertyChanged under the property's own name, even when the value is unchanged. AlarmCollection
 * listens for the "IsAknowledged" notification to recount, so that string must stay in step with
 * the property.
 */
using System;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Alarms
{
    public class Alarm : NotifyPropertyChangedBase
    {
        /// <summary>
        /// These initial values remain when the XML omits an attribute: the AlarmActivityDetection
        /// type, empty strings, zero numbers and false.
        /// </summary>
        private AlarmType _alarmType = AlarmType.AlarmActivityDetection;
        private ulong _alarmValue;
        private string _siteName = string.Empty;
        private string _siteUri = string.Empty;
        private string _deviceName = string.Empty;
        private string _deviceUri = string.Empty;
        /// <summary>
        /// Both timestamps default to the local clock at construction, so an alarm read without
        /// these attributes shows its creation time.
        /// </summary>
        private DateTime _localTime = DateTime.Now;
        private DateTime _remoteTime = DateTime.Now;
        private long _timeZoneId;
        /// <summary>
        /// Starts false, so a new alarm counts toward AlarmCollection's tally until this is set.
        /// </summary>
        private bool _isAcknowledged;

        [XmlAttribute]
        public AlarmType AlarmType
        {
            get { return _alarmType; }
            set 
            { 
                _alarmType = value;
                OnPropertyChanged( "AlarmType" );
            }
        }

        [XmlAttribute]
        public ulong AlarmValue
        {
            get { return _alarmValue; }
            set 
            { 
                _alarmValue = value;
                OnPropertyChanged( "AlarmValue" );
            }
        }

        [XmlAttribute]
        public String SiteName
        {
            get { return _siteName; }
            set 
            { 
                _siteName = value;
                OnPropertyChanged( "SiteName" );
            }
        }

        [XmlAttribute]
        public String SiteUri
        {
            get { return _siteUri; }
            set
            {
                _siteUri = value;
                OnPropertyChanged( "SiteUri" );
            }
        }

        [XmlAttribute]
        public String DeviceName
        {
            get { return _deviceName; }
            set 
            { 
                _deviceName = value;
                OnPropertyChanged( "DeviceName" );
            }
        }

        [XmlAttribute]
        public String DeviceUri
        {
            get { return _deviceUri; }
            set
            {
                _deviceUri = value;
                OnPropertyChanged( "DeviceUri" );
            }
        }

        [XmlAttribute]
        public DateTime LocalTime
        {
            get { return _localTime; }
            set 
            { 
                _localTime = value;
                OnPropertyChanged( "LocalTime" );
            }
        }

        [XmlAttribute]
        public DateTime RemoteTime
        {
            get { return _remoteTime; }
            set 
            { 
                _remoteTime = value;
                OnPropertyChanged( "RemoteTime" );
            }
        }

        /// <summary>
        /// Stored and reported as given. The class does not use it to convert between LocalTime and
        /// RemoteTime.
        /// </summary>
        [XmlAttribute]
        public long TimeZoneId
        {
            get { return _timeZoneId; }
            set 
            { 
                _timeZoneId = value;
                OnPropertyChanged( "TimeZoneId" );
            }
        }

        /// <summary>
        /// The attribute and the notification both use the spelling IsAknowledged. AlarmCollection
        /// compares against that exact string, so renaming one without the other stops the recount.
        /// </summary>
        [XmlAttribute]
        public Boolean IsAknowledged 
        {
            get { return _isAcknowledged; }
            set
            {
                _isAcknowledged = value;
                OnPropertyChanged( "IsAknowledged" );
            }
        }
    }
}
