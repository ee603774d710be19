/*
 * Turns left-button presses and drags over the control's surface into PTZ commands for the
 * LivePtzCamera in its DataContext. Each pointer position is passed to PtzUtility together with
 * the control's size and an edge band of 20%, and a command is sent through PtzService only when
 * PtzUtility reports the position as valid. Releasing the button or leaving the control during a
 * drag sends StopAll. A flag guarded by a lock lets one command wait for its reply at a time, and
 * the service's completion event clears that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valnebex.Web.Silverlight.Core.Utilities;
using Valnebex.Web.Silverlight.Core.Services.PTZ;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class OverlayPtzController : Control
    {
        /// <summary>
        /// This is the fraction of the current size used as the band. For a 400 by 300 control,
        /// GeneratePtzCommand receives 80 and 60.
        /// </summary>
        private static double PTZ_ZOOM_BAND = 0.2; // 20%
        /// <summary>
        /// This is set on a left press and cleared on release or leave. Moves only send commands
        /// while it is set.
        /// </summary>
        private bool _bIsMouseDown;
        /// <summary>
        /// This is set each time a command is sent and cleared by OnPtzCommanePerformed. While it
        /// is set, only StopAll gets through.
        /// </summary>
        private bool _bIsWaitingForPtzReply;

        public OverlayPtzController()
        {
            // This lets the platform find the default style and template keyed to this type.
            this.DefaultStyleKey = typeof(OverlayPtzController);
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handler attached here is the only place that clears the waiting flag. Without
            // it, after the first non-stop command only StopAll would be sent.
            PtzService.PerformPtzActionCompleted += new EventHandler(OnPtzCommanePerformed);

        }

        #region Protected Methods
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _bIsMouseDown = true;
            GenerateAndSendPtzCommand(e.GetPosition(this));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!_bIsMouseDown)
            {
                // do nothing if the mouse is not down.
                return;
            }

            GenerateAndSendPtzCommand(e.GetPosition(this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Without a LivePtzCamera as DataContext, no stop command is sent.
            LivePtzCamera ptzLiveWindow = this.DataContext as LivePtzCamera; 
            base.OnMouseLeftButtonUp(e);

            if (ptzLiveWindow == null)
            {
                return;
            }

            if (_bIsMouseDown)
            {
                // the motion stops when the mouse button has been lifted.
                SendPtzAction(ptzLiveWindow.ContextId, PtzCommandEnum.StopAll, 0, 0);
            }

            _bIsMouseDown = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            LivePtzCamera ptzLiveWindow = this.DataContext as LivePtzCamera;
            if (_bIsMouseDown && ptzLiveWindow != null)
            {
                // the motion stops when the pointer leaves during a drag.
                SendPtzAction(ptzLiveWindow.ContextId, PtzCommandEnum.StopAll, 0, 0);
            }
            _bIsMouseDown = false;
        }

        #endregion

        #region PrivateMethods

        private void GenerateAndSendPtzCommand(Point ptMousePosition)
        {
            ulong ulParam1;
            ulong ulParam2;
            PtzCommandEnum ptzCommand;
            LivePtzCamera ptzLiveWindow = this.DataContext as LivePtzCamera;

            if (ptzLiveWindow == null)
            {
                return;
            }

            // The out command and parameters are used only when this returns true. Otherwise
            // nothing is sent for this position.
            bool bMouseIsOverValidArea = PtzUtility.GeneratePtzCommand(ptMousePosition, this.ActualWidth, this.ActualHeight,  this.ActualWidth * PTZ_ZOOM_BAND, this.ActualHeight * PTZ_ZOOM_BAND, out ptzCommand, out ulParam1, out ulParam2);
            if (bMouseIsOverValidArea == true)
            {
                SendPtzAction(ptzLiveWindow.ContextId, ptzCommand, ulParam1, ulParam2);
            }
        }

        private void SendPtzAction(ulong nContextId, PtzCommandEnum ptzCommand, ulong nParam1, ulong nParam2)
        {
            lock (this)
            {
                // this logic is to ensure that multiple ptz actions are not requested at the same time 
                // do to the the mouse events occuring at a high rate
                if (_bIsWaitingForPtzReply == false || ptzCommand == PtzCommandEnum.StopAll)
                {
                    // StopAll passes the waiting check, so a release can stop motion even while a
                    // reply is pending. It still sets the flag, like every other command sent.
                    PtzService.RequestPerformPtzAction(nContextId, ptzCommand, nParam1, nParam2);
                    _bIsWaitingForPtzReply = true;
                }
            }
        }

        void OnPtzCommanePerformed(object sender, EventArgs e)
        {
            lock (this)
            {
                _bIsWaitingForPtzReply = false;
            }
        }

        #endregion

    }
}
