/*
 * Abstract base for live cameras that adds video state to LiveDevice: format, image, frame rate,
 * connecting message, connection flag, picture size and masking. Several setters do not assign
 * directly. They pass the assignment and PropertyChanged to a callback given to
 * Execute.Instance.PostToUiThread, so notifications come from that callback. PictureWidth and
 * PictureHeight store the value at once and post only the notification. Masking assigns and
 * notifies on the calling thread.
 */
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    public abstract class LiveCamera : LiveDevice
    {
        #region Variables
        
        private string _fps = string.Empty;
        private string _sConnectingMessage = string.Empty;
        /// <summary>
        /// Starts true and is separate from LiveDevice.ConnectionState, which starts Disconnected.
        /// </summary>
        private bool _bIsConnected = true;
        private CameraMasking _Masking;
        private ImageSource _imageSource;
        double _pictureWidth;
        double _pictureHeight;

        private CameraSystemType _cameraSystemType;
        private VideoFormat _videoFormat;

        #endregion Variables
        
        #region Constructors

        protected LiveCamera()
        {
        }

        #endregion Constructors

        #region Properties

        [XmlAttribute( AttributeName="SystemType" )]
        public CameraSystemType SystemType
        {
            get
            {
                return _cameraSystemType;
            }
            set
            {
                _cameraSystemType = value;
                OnPropertyChanged( "SystemType" );
            }
        }

        [XmlAttribute]
        public VideoFormat VideoFormat
        {
            get
            {
                return _videoFormat;
            }
            set
            {
                // The check reads the current field, but the assignment runs in the posted
                // callback. If posting defers the callback, two different values set in quick
                // succession can both pass this check and then apply in posting order.
                if ( _videoFormat != value )
                {
                    Execute.Instance.PostToUiThread(
                        ( obj ) =>
                        {
                            _videoFormat = value;
                            OnPropertyChanged( "VideoFormat" );
                        },
                        null );
                }
            }
        }

        
        /// <summary>
        /// Has no equality check: every set posts an update and raises a notification, even for the
        /// same image.
        /// </summary>
        public ImageSource ImageSource
        {
            set
            {
                // The field changes only inside the callback. If the post is deferred, a read
                // right after the set still returns the previous image.
                Execute.Instance.PostToUiThread( obj =>
                {
                    _imageSource = value;
                    OnPropertyChanged( "ImageSource" );
                }, null );
            }
            get
            {
                return _imageSource;
            }
        }
        
        public string Fps
        {
            set
            {
                Execute.Instance.PostToUiThread( obj =>
                {
                    _fps = value;
                    OnPropertyChanged( "Fps" );
                }, null );
            }
            get
            {
                return _fps;
            }
        }

        public string ConnectingMessage
        {
            set
            {
                Execute.Instance.PostToUiThread(obj =>
                {
                    _sConnectingMessage = value;
                    OnPropertyChanged("ConnectingMessage");
                }, null);
            }
            get
            {
                return _sConnectingMessage;
            }
        }

        public bool IsConnected
        {
            get { return _bIsConnected; }
            set
            {
                // Follows the same posted pattern with no equality check, so repeated sets each
                // notify.
                Execute.Instance.PostToUiThread(obj =>
                {
                    _bIsConnected = value;
                    OnPropertyChanged("IsConnected");
                }, null);
            }
        }

         public double PictureWidth
         {
             get 
             {
                 return _pictureWidth; 
             }
             set 
             {
                 // Uses exact double equality. The field is written at once on the calling thread
                 // and only the notification is posted, so the getter returns the new size
                 // immediately.
                 if (_pictureWidth != value)
                 {
                     _pictureWidth = value;

                     Execute.Instance.PostToUiThread(obj =>
                     {
                         OnPropertyChanged("PictureWidth");
                     }, null);
                 }
             }
         }

         public double PictureHeight
         {
             get
             {
                 return _pictureHeight;
             }
             set
             {
                 if (_pictureHeight != value)
                 {
                     _pictureHeight = value;

                     Execute.Instance.PostToUiThread(obj =>
                     {
                         OnPropertyChanged("PictureHeight");
                     }, null);
                 }
             }
         }

         public CameraMasking Masking
         {
             get
             {
                 return _Masking;
             }
             set
             {
                 // Compares with CameraMasking's != operator. Unlike the picture sizes, this
                 // notification is raised on the calling thread and is not posted.
                 if ( _Masking != value )
                 {
                     _Masking = value;
                     OnPropertyChanged( "Masking" );
                 }
             }
         }

         public Video.VideoSettings VideoSettings
         {
             get
             {
                 // Returns the static VideoSettings.Intance rather than settings held by this
                 // camera.
                 return Video.VideoSettings.Intance;
             }
         }

        #endregion Properties
    }
}
