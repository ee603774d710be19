/*
 * Handles a MediaElement failure for a live device. It logs the failure to the server with the
 * stream context and the device's site and name, then asks the enclosing VideoMatrix to restart
 * the item bound to the element. The detailed message is written only when the trigger parameter
 * is ExceptionRoutedEventArgs and the stream source is a Stream.
 */
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.Streams;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Actions.Utilities;
using Valnebex.Web.Silverlight.Core.Controls;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    ///     This class implements an action that allows handle the VideoStreamMediaElement moddel when error ocurred
    /// </summary>
    public class VideoStreamMediaFailedAction : TriggerAction<MediaElement>
    {
        #region Protected Methods
        protected override void Invoke(object parameter)
        {
            ExceptionRoutedEventArgs eventArgs = parameter as ExceptionRoutedEventArgs;
            LiveDevice deviceToHandle = this.AssociatedObject.DataContext as LiveDevice;
            // The cast uses as, so a registered source that is not a Stream only skips the
            // detailed log line.
            Stream stream = StreamsManager.Instance.GetStreamSource(deviceToHandle) as Stream;

            // log back to the server
            if (stream != null && deviceToHandle != null && eventArgs != null)
            {
                // FirstOrDefault gives null when the stream has no context ids, and string.Format
                // prints that as empty text.
                LogService.LogError(string.Format("VideoStreamMediaFailedAction: MediaStreamSource context={0} Failed for device <{1} - {2}> ! message:{3}", stream.GetContextIds().FirstOrDefault(), deviceToHandle.SiteName, deviceToHandle.Name, eventArgs.ErrorException.Message));
            }

            // try to restart the item in the VideoMatrix
            if (deviceToHandle != null)
            {
                // This restart notice is logged for every live device, even when the detailed
                // failure line above was skipped.
                LogService.LogError(string.Format("VideoStreamMediaFailedAction: MediaStreamSource Will attempt to restart device <{0} - {1}> in VideoMatrix", deviceToHandle.SiteName, deviceToHandle.Name));
                VideoMatrix vm = VisualHelpers.FindVideoMatrix((FrameworkElement)this.AssociatedObject);
                if (vm != null)
                {
                    // The element's data context is passed on, so the matrix restarts the item it
                    // bound to this element.
                    vm.RestartItem(AssociatedObject.DataContext);
                }
            }
        }

        #endregion
    }
}
