/*
 * Attaches the video stream for the element's data context. StreamsManager is asked for the video
 * MediaStreamSource, which is then set on the MediaElement.
 * VideoStreamSizeChangedMediaElementAction later looks up the same video source to report frame
 * size.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Streams;
using Valnebex.Web.Silverlight.Core.Interactivity;
namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    ///     This class implements an action that allow attach an video media stream
    /// </summary>
    public class AttachVideoStreamToMediaElementAction : TriggerAction<MediaElement>
    {
        #region Protected Methods
        protected override void Invoke(object parameter)
        {
            //get the object in the UI layer from the data context set in the binding
            object DataContextObject = AssociatedObject.DataContext;

            //get the streaming object created by the StreamManager
            MediaStreamSource mediaStreamSource = StreamsManager.Instance.GetVideoStreamSource(DataContextObject);

            // A null source, meaning no video stream for this context, leaves the element
            // untouched.
            if (mediaStreamSource != null)
            {
                //this triggers the streaming
                AssociatedObject.SetSource(mediaStreamSource); //call SetSource on the sealed class MediaElement
            }
        }
        #endregion
    }
}
