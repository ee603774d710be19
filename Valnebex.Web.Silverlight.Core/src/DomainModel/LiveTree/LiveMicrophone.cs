/*
 * A live audio device that carries its audio format and sample rate as XML attributes, and each
 * set raises PropertyChanged. The class attributes CanDragDropDevice(true) and
 * DataTemplate("LiveAudioTemplate") attach drag-and-drop and template metadata to the type.
 */
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.Behaviors;
using Valnebex.Web.Silverlight.Core.Presentation;

namespace Valnebex.Web.Silverlight.Core.DomainModel.LiveTree
{
    [CanDragDropDevice( true )]
    [DataTemplate( "LiveAudioTemplate" )]
    public class LiveMicrophone : LiveDevice
    {
        private AudioFormat _audioFormat;
        private SampleRate _sampleRate;

        [XmlAttribute]
        public AudioFormat AudioFormat
        {
            get { return _audioFormat; }
            set 
            { 
                _audioFormat = value;
                OnPropertyChanged("AudioFormat");
            }
        }

        [XmlAttribute]
        public SampleRate SampleRate
        {
            get { return _sampleRate; }
            set 
            { 
                _sampleRate = value;
                OnPropertyChanged( "SampleRate" );
            }
        }
    }
}
