/*
 * Starts a stream on a MediaElement. It looks up the general MediaStreamSource that StreamsManager
 * holds for the element's data context and assigns it with SetSource, which begins playback.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public class AttachStreamToMediaElementAction : TriggerAction<MediaElement>
    {
        protected override void Invoke(object parameter)
        {
            //get the object in the UI layer from the data context set in the binding
            object DataContextObject = AssociatedObject.DataContext;

            //get the streaming object created by the StreamManager
            MediaStreamSource mediaStreamSource = StreamsManager.Instance.GetStreamSource(DataContextObject);

            // If no stream source is registered for the data context, the trigger has no effect.
            if (mediaStreamSource != null)
            {
                //this triggers the streaming
                AssociatedObject.SetSource(mediaStreamSource); //call SetSource on the sealed class MediaElement
            }
        }
    }
}
