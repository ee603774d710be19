// Stands in for Silverlight's MediaStreamSource family (System.Windows.Media) and the
// MediaElement.SetSource(MediaStreamSource) / BitmapImage.SetSource(Stream) members. WPF's
// MediaElement cannot play samples handed over by code: a source set on a MediaElement is opened
// and its samples are pulled by the consumer (Open/RequestSample and the events below).
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public enum MediaStreamType
    {
        Audio = 0,
        Video = 1,
        Script = 2,
    }

    public enum MediaStreamSourceDiagnosticKind
    {
        BufferLevelInMilliseconds = 0,
        BufferLevelInBytes = 1,
    }

    public enum MediaSourceAttributesKeys
    {
        CanSeek = 0,
        Duration = 1,
        DRMHeader = 2,
    }

    public enum MediaStreamAttributeKeys
    {
        CodecPrivateData = 0,
        VideoFourCC = 1,
        Height = 2,
        Width = 3,
    }

    public enum MediaSampleAttributeKeys
    {
        KeyFrameFlag = 0,
        DRMInitializationVector = 1,
        BufferWidth = 2,
        BufferHeight = 3,
        FrameWidth = 4,
        FrameHeight = 5,
    }

    public class MediaStreamDescription
    {
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            this.Type = type;
            this.MediaAttributes = mediaStreamAttributes;
        }

        public MediaStreamType Type { get; private set; }
        public IDictionary<MediaStreamAttributeKeys, string> MediaAttributes { get; private set; }
    }

    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            this.MediaStreamDescription = mediaStreamDescription;
            this.Stream = stream;
            this.Offset = offset;
            this.Count = count;
            this.Timestamp = timestamp;
            this.Attributes = attributes;
        }

        public MediaStreamDescription MediaStreamDescription { get; private set; }
        public Stream Stream { get; private set; }
        public long Offset { get; private set; }
        public long Count { get; private set; }
        public long Timestamp { get; private set; }
        public IDictionary<MediaSampleAttributeKeys, string> Attributes { get; private set; }
    }

    /// <summary>
    /// A source of media samples, driven by its consumer: Open, then RequestSample per stream; the
    /// source answers through the Report* calls, which raise the events below.
    /// </summary>
    public abstract class MediaStreamSource
    {
        public event EventHandler<MediaOpenedEventArgs> MediaOpened;
        public event EventHandler<MediaSampleEventArgs> SampleReady;
        public event EventHandler<MediaSampleProgressEventArgs> SampleProgress;

        public void Open() { this.OpenMediaAsync(); }
        public void RequestSample(MediaStreamType mediaStreamType) { this.GetSampleAsync(mediaStreamType); }
        public void Seek(long seekToTime) { this.SeekAsync(seekToTime); }
        public void Close() { this.CloseMedia(); }

        protected abstract void OpenMediaAsync();
        protected abstract void SeekAsync(long seekToTime);
        protected abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);
        protected abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);
        protected abstract void CloseMedia();

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            var handler = this.MediaOpened;
            if (handler != null) handler(this, new MediaOpenedEventArgs(mediaStreamAttributes, new List<MediaStreamDescription>(availableMediaStreams)));
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            var handler = this.SampleReady;
            if (handler != null) handler(this, new MediaSampleEventArgs(mediaStreamSample));
        }

        protected void ReportGetSampleProgress(double bufferingProgress)
        {
            var handler = this.SampleProgress;
            if (handler != null) handler(this, new MediaSampleProgressEventArgs(bufferingProgress));
        }

        /// <summary>
        /// Empty: in Silverlight this lets the MediaElement finish its seek; here no event is
        /// raised, so nothing learns that a seek completed.
        /// </summary>
        protected void ReportSeekCompleted(long timeSeekedTo)
        {
        }

        /// <summary>
        /// Empty as well; Silverlight would complete the stream switch for the MediaElement here.
        /// </summary>
        protected void ReportSwitchMediaStreamCompleted(MediaStreamDescription mediaStreamDescription)
        {
        }
    }

    public class MediaOpenedEventArgs : EventArgs
    {
        public MediaOpenedEventArgs(IDictionary<MediaSourceAttributesKeys, string> sourceAttributes, IList<MediaStreamDescription> streams)
        {
            this.SourceAttributes = sourceAttributes;
            this.Streams = streams;
        }

        public IDictionary<MediaSourceAttributesKeys, string> SourceAttributes { get; private set; }
        public IList<MediaStreamDescription> Streams { get; private set; }
    }

    public class MediaSampleEventArgs : EventArgs
    {
        public MediaSampleEventArgs(MediaStreamSample sample) { this.Sample = sample; }
        public MediaStreamSample Sample { get; private set; }
    }

    public class MediaSampleProgressEventArgs : EventArgs
    {
        public MediaSampleProgressEventArgs(double progress) { this.Progress = progress; }
        public double Progress { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public static class MediaElementSourceExtensions
    {
        private static readonly DependencyProperty MediaStreamSourceProperty =
            DependencyProperty.RegisterAttached("MediaStreamSource", typeof(MediaStreamSource), typeof(MediaElementSourceExtensions));

        extension(MediaElement mediaElement)
        {
            /// <summary>Attaches the source to the element (closing the one attached before) and opens it.</summary>
            public void SetSource(MediaStreamSource mediaStreamSource)
            {
                var previous = (MediaStreamSource)mediaElement.GetValue(MediaStreamSourceProperty);
                if (previous != null && previous != mediaStreamSource)
                    previous.Close();
                mediaElement.SetValue(MediaStreamSourceProperty, mediaStreamSource);
                if (mediaStreamSource != null)
                    mediaStreamSource.Open();
            }

            public MediaStreamSource MediaStreamSource
            {
                get { return (MediaStreamSource)mediaElement.GetValue(MediaStreamSourceProperty); }
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public static class BitmapImageSourceExtensions
    {
        extension(BitmapImage bitmapImage)
        {
            /// <summary>Decodes the image from the stream at once, so the stream may be closed afterwards.</summary>
            public void SetSource(Stream streamSource)
            {
                // WPF lets a BitmapImage be initialized only once, so a second SetSource on the
                // same image throws, while Silverlight loads the new stream.
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = streamSource;
                bitmapImage.EndInit();
            }
        }
    }
}
