/*
 * Holds the display state of a playback camera that the playback video and controller templates
 * bind to. The setters that feed the view go through Execute.Instance.PostToUiThread. VideoFormat,
 * ImageSource, Fps, ConnectingMessage and IsConnected store their value inside the posted
 * callback, so their fields change only when that callback runs. PictureWidth, PictureHeight and
 * Masking store the value at once and post only the notification. SystemType is set and notified
 * on the calling thread. VideoSettings hands out the shared settings singleton.
 */
using System.Windows;
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.Behaviors;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Presentation;
using System.Windows.Media;
using System.Windows.Threading;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [ControllerDataTemplate("PlaybackControllerTemplate")]
    [CanDragDropDevice(true)]
    [DataTemplate("PlaybackVideoTemplate")]
    public class PlaybackCamera : PlaybackDevice
    {
        private CameraSystemType _cameraSystemType;
        private VideoFormat _videoFormat;
        private string _fps = string.Empty;
        private string _sConnectingMessage = string.Empty;
        /// <summary>
        /// Starts true, so a new camera reads as connected until IsConnected is set otherwise.
        /// </summary>
        private bool _bIsConnected = true;
        private CameraMasking _Masking;
        private double _pictureWidth;
        private double _pictureHeight;
        private ImageSource _imageSource;


        /// <summary>
        /// SystemType and VideoFormat are serialized as XML attributes of the camera element rather
        /// than as child elements.
        /// </summary>
        [XmlAttribute]
        public CameraSystemType SystemType
        {
            get { return _cameraSystemType; }
            set { _cameraSystemType = value; OnPropertyChanged("SystemType"); } 
        }

        [XmlAttribute]
        public VideoFormat VideoFormat
        {
            get { return _videoFormat; }
            set
            {
                // Since only UI thread can modify UI elements that depend on this property
                if (_videoFormat != value)
                {
                    Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                    {
                        _videoFormat = value; OnPropertyChanged("VideoFormat");
                    }), null);
                }
            }
        }

        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set
            {
                // This setter, like Fps, ConnectingMessage and IsConnected, has no equality check.
                // Every assignment posts a callback and raises a notification, even when the value
                // is unchanged.
                Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                {
                    _imageSource = value; OnPropertyChanged("ImageSource");
                }), null);
            }
        }

        public string Fps
        {
            get { return _fps; }
            set
            {
                Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                {
                    _fps = value; OnPropertyChanged("Fps");
                }), null);
            }
        }

        public string ConnectingMessage
        {
            get { return _sConnectingMessage; }
            set
            {
                Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                {
                    _sConnectingMessage = value; OnPropertyChanged("ConnectingMessage");
                }), null);
            }
        } 
        
        public bool IsConnected
        {
            get { return _bIsConnected; }
            set
            {
                Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                {
                    _bIsConnected = value; OnPropertyChanged("IsConnected");
                }), null);
            }
        }

        public double PictureWidth
        {
            get { return _pictureWidth; }
            set
            {
                // Since only UI thread can modify UI elements that depend on this property
                if (_pictureWidth != value)
                {
                    _pictureWidth = value;
                    Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                    {
                        OnPropertyChanged("PictureWidth");
                    }), null);
                }
            }
        }
        public double PictureHeight
        {
            get { return _pictureHeight; }
            set
            {
                // Since only UI thread can modify UI elements that depend on this property
                if (_pictureHeight != value)
                {
                    // Same pattern as PictureWidth: the height is stored now and only the
                    // notification goes to the UI thread.
                    _pictureHeight = value;
                    Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                    {
                        OnPropertyChanged("PictureHeight");
                    }), null);
                }
            }
        }

        public CameraMasking Masking
        {
            get { return _Masking; }
            set
            {
                // Since only UI thread can modify UI elements that depend on this property
                if (_Masking != value)
                {
                    // The field is stored on the calling thread, and only the Masking notification
                    // is posted to the UI thread.
                    _Masking = value;
                    Execute.Instance.PostToUiThread(new System.Threading.SendOrPostCallback(delegate(object param0)
                    {
                        OnPropertyChanged("Masking");
                    }), null);
                }
            }
        }

        public VideoSettings VideoSettings
        {
            get
            {
                // Returns the single VideoSettings instance, so every camera exposes the same
                // settings object and sees the same change notifications.
                return VideoSettings.Intance;
            }
        }
    }
}
