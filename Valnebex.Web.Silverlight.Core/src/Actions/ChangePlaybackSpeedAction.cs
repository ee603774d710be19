/*
 * Applies a chosen PlaybackSpeedEnum to the playback device or group bound to the element.
 * PlaybackSpeedUtil turns the enum into a step value, used for backwards play, and a percent, used
 * for normal and forward play. The speed and paused flag are stored on the model, and
 * StreamsManager is then asked to pause or change speed. A speed that maps to both zero step and
 * zero percent means pause. StartStopPlayAction later reads the stored speed when resuming.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.DomainModel;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    ///     This action sets the playback speed in the associated object
    /// </summary>
    public class ChangePlaybackSpeedAction : TriggerAction<FrameworkElement>
    {
        #region Private Members

        /// <summary>
        /// Static initializers run in the order they appear in the source, so this field must stay
        /// above the registrations that use it as the owner type; otherwise they would receive
        /// null.
        /// </summary>
        private static Type s_thisType = typeof(ChangePlaybackSpeedAction);

        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty PlayStepProperty
            = DependencyProperty.Register("PlayStep",
                                          typeof(int),
                                          s_thisType,
                                          new PropertyMetadata(0));

        public static readonly DependencyProperty PlaySpeedProperty
            = DependencyProperty.Register("PlaySpeed",
                                          typeof(int),
                                          s_thisType,
                                          new PropertyMetadata(0));

        /// <summary>
        /// The default is Forward1, so an action with no PlaybackSpeed set applies that speed.
        /// </summary>
        public static readonly DependencyProperty PlaybackSpeedProperty
            = DependencyProperty.Register("PlaybackSpeed",
                                          typeof(PlaybackSpeedEnum),
                                          s_thisType,
                                          new PropertyMetadata(PlaybackSpeedEnum.Forward1));

        public PlaybackSpeedEnum PlaybackSpeed
        {
            get { return (PlaybackSpeedEnum)GetValue(PlaybackSpeedProperty); }
            set { SetValue(PlaybackSpeedProperty, value); }
        }

        #endregion

        #region Protected Methods
        protected override void Invoke(object parameter)
        {
            int playStep = 0;
            uint playSpeed = 0;
            StreamsManager streamsManager = StreamsManager.Instance; // Streams manager

            // for backwards
            playStep = PlaybackSpeedUtil.PlaybackSpeedEnumToPlayStep(this.PlaybackSpeed);

            // for normal & forwards
            playSpeed = PlaybackSpeedUtil.PlaybackSpeedEnumToSpeedPercent(this.PlaybackSpeed);

            // Only PlaybackDevice and PlaybackGroup models record the speed and paused state. Any
            // other data context still receives the stream request below.
            if (this.AssociatedObject.DataContext is PlaybackDevice)
            {
                ((PlaybackDevice)this.AssociatedObject.DataContext).PlaybackSpeed = this.PlaybackSpeed;
                ((PlaybackDevice)this.AssociatedObject.DataContext).IsPaused = playStep == 0 && playSpeed == 0;
            }
            else if (this.AssociatedObject.DataContext is PlaybackGroup)
            {
                ((PlaybackGroup)this.AssociatedObject.DataContext).PlaybackSpeed = this.PlaybackSpeed;
                ((PlaybackGroup)this.AssociatedObject.DataContext).IsPaused = playStep == 0 && playSpeed == 0;
            }

            // This uses the same zero test as the IsPaused flag, so the model's paused state and
            // the stream request always agree.
            if (playSpeed == 0 && playStep == 0)
            {
                streamsManager.RequestPausePlayback(this.AssociatedObject.DataContext);
            }
            else
            {
                // The step and percent are passed together; the StreamsManager call receives both
                // even though each speed uses only one of them.
                streamsManager.RequestChangePlaybackSpeed(this.AssociatedObject.DataContext, playStep, playSpeed);
            }
        }
        #endregion
    }
}
