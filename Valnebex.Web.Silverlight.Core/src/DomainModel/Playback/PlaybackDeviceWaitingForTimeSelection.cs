/*
 * Holds the state of a device waiting for a playback time to be chosen. That state is its name,
 * the source device, an optional attached microphone and the selected time, and each raises change
 * notification when set. Setting SourceDevice also recomputes IsSourceDeviceLive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Presentation;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [DataTemplate("PlaybackTimeSelectionDataTemplate")]
    public class PlaybackDeviceWaitingForTimeSelection : NotifyPropertyChangedBase
    {
        private string _txName  = string.Empty;
        private object _sourceDevice;
        /// <summary>
        /// Starts true before any SourceDevice is assigned.
        /// </summary>
        private bool _isSourceDeviceLive = true;
        private object _attachedMicrophone;
        /// <summary>
        /// Null until a time is assigned.
        /// </summary>
        private DateTime? _selectedTime = null;

        public string TxName
        {
            get { return _txName; }
            set { _txName = value; OnPropertyChanged("TxName"); }
        }

        public object SourceDevice
        {
            get { return _sourceDevice; }
            set 
            { 
                _sourceDevice = value;
                OnPropertyChanged("SourceDevice");
                // Derived from the runtime type: a LiveDevice or any subclass gives true, while
                // anything else, including null, gives false. It is set after the SourceDevice
                // notification, so handlers of that event still read the previous live flag.
                IsSourceDeviceLive = (_sourceDevice is LiveDevice);
            }
        }

        public bool IsSourceDeviceLive
        {
            get { return _isSourceDeviceLive; }
            set { _isSourceDeviceLive = value; OnPropertyChanged("IsSourceDeviceLive"); }
        }  

        public object AttachedMicrophone
        {
            get { return _attachedMicrophone; }
            set { _attachedMicrophone = value; OnPropertyChanged("AttachedMicrophone"); }
        }

        public DateTime? SelectedTime
        {
            get { return _selectedTime; }
            set { _selectedTime = value; OnPropertyChanged("SelectedTime"); }
        }
    }
}
