/*
 * Playback device carrying an audio format and a sample rate. Both are serialized as XML
 * attributes and raise change notification. It uses the same controller and video templates as
 * PlaybackCamera.
 */
using Valnebex.Web.Silverlight.Core.Presentation;
using Valnebex.Web.Silverlight.Core.Behaviors;
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    [ControllerDataTemplate("PlaybackControllerTemplate")]
    [DataTemplate("PlaybackVideoTemplate")]
    public class PlaybackMicrophone : PlaybackDevice
    {
        private AudioFormat _audioFormat;
        private SampleRate _sampleRate;

        [XmlAttribute]
        public AudioFormat AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; OnPropertyChanged("AudioFormat"); }
        }

        [XmlAttribute]
        public SampleRate SampleRate
        {
            get { return _sampleRate; }
            set { _sampleRate = value; OnPropertyChanged("SampleRate"); }
        }
    }
}
