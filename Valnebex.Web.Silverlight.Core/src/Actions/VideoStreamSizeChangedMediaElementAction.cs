/*
 * Copies the MediaElement's natural video width and height into the Stream behind its video
 * source, so the stream holds the current frame size. It does nothing when the source for the data
 * context is missing or not a Stream.
 */
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    
    /// <summary>
    /// This class allow update the current size of frame in the streaming
    /// </summary>
    public class VideoStreamSizeChangedMediaElementAction : TriggerAction<MediaElement>
    {
        #region Protected Methods
        protected override void Invoke(object parameter)
        {
            //get the object in the UI layer from the data context set in the binding
            object DataContextObject = this.AssociatedObject.DataContext;

            //get the streaming object created by the StreamManager
            Stream mediaStreamSource = StreamsManager.Instance.GetVideoStreamSource(DataContextObject) as Stream;

            // update the current size
            if (mediaStreamSource != null)
            {
                // These are the element's current natural dimensions, written each time the
                // trigger fires.
                mediaStreamSource.NaturalWidth = this.AssociatedObject.NaturalVideoWidth;
                mediaStreamSource.NaturalHeight = this.AssociatedObject.NaturalVideoHeight;
            }
        }
        #endregion
    }
}
