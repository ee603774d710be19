/*
 * Starts audio for a MediaElement. When triggered, it asks StreamsManager for the audio
 * MediaStreamSource registered for the element's data context and sets it as the element's source.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class AttachAudioStreamToMediaElementAction : TriggerAction<MediaElement>
    {
        protected override void Invoke(object parameter)
        {
            object DataContextObject = this.AssociatedObject.DataContext;

            //get the streaming object created by the StreamManager
            MediaStreamSource mediaStreamSource = StreamsManager.Instance.GetAudioStreamSource(DataContextObject);

            // A null result means no audio stream exists for this context; the element keeps
            // whatever source it already had.
            if (mediaStreamSource != null)
            {
                //this triggers the streaming
                AssociatedObject.SetSource(mediaStreamSource); //call SetSource on the sealed class MediaElement
            }
        }
    }

}
