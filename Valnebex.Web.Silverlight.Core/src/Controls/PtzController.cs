/*
 * Drives a camera from a templated panel, using the LiveCamera held in SelectedDevice. A press or
 * drag on the panel is turned into zoom, pan, tilt or combined commands whose speed grows with the
 * distance from a central 40 by 40 square. Releasing the button sends StopAll. Preset clicks send
 * SetPreset or MoveToPreset, depending on IsSetPresetMode. Releasing the speed slider sends
 * AutoPanSpeed. Every command goes through SendPtzAction, where a lock-guarded flag blocks further
 * commands until PtzService signals completion; StopAll is the exception. OnApplyTemplate must run
 * before any mouse handler, because it supplies the panel whose size the geometry uses.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Valnebex.Web.Silverlight.Core.Services.PTZ;
using Valnebex.Web.Silverlight.Core.DomainModel.PTZ;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class PtzController : DeviceController
    {
        #region Properties

        /// <summary>
        /// The Selecction Prest Property.
        /// </summary>
        public bool IsSetPresetMode
        {
            get
            {
                return (bool)GetValue(IsSetPresetModeProperty);
            }
            set
            {
                SetValue(IsSetPresetModeProperty, value);
            }
        }
        #endregion
        
		#region PrivateMembers
        /// <summary>
        /// This template part is found by name in OnApplyTemplate. Its ActualWidth and ActualHeight
        /// define the zoom square and the speed scale.
        /// </summary>
        private Control _panTiltPanel;
        private ListBox _presetsListBox;
        private Slider _panSpeedSlider;
        private ObservableCollection<Preset>  _presetsList = new ObservableCollection<Preset> ();
        /// <summary>
        /// This is set when a command is sent and cleared by OnPerformPtzCompleted, with both steps
        /// under the same lock. While it is set, SendPtzAction drops everything except StopAll.
        /// </summary>
        private bool _bIsWaitingForPtzReply;
        private bool _bPanTiltIsMouseDown;
        /// <summary>
        /// This is the size in pixels of the central square. Clicks inside it zoom, and its edges
        /// are where pan and tilt speed starts from zero.
        /// </summary>
        private const double _cZoomBarWidth = 40.0;
        private const double _cZoomBarHeight = 40.0;
        #endregion
		
		#region Public Properties
        /// <summary>
        /// PresetsList
        /// </summary>
        public ObservableCollection<Preset> Presets
        {
            get 
            {
                return _presetsList;
            }
        }
        #endregion
		#region Constructors
 

        public PtzController()
        {
            // The only handler in this control that clears the waiting flag is attached here, at
            // construction, before any template is applied.
            PtzService.PerformPtzActionCompleted += new EventHandler(OnPerformPtzCompleted);

             // there are 99 presets by default on all ptz camera
            _presetsList.Clear();
            // Preset numbers run from 1 through 99 inclusive. Each number becomes the first
            // parameter of SetPreset or MoveToPreset.
            for (ulong i = 1; i <= 99; ++i)
            {
                _presetsList.Add(new Preset { 
                    PresetNumber = i
                }
                );
            }
        }
        #endregion
		
        #region Event Handlers

        /// <summary>
        /// Raised when a pan mouse down happens on the pan and tilt control
        /// </summary>
        /// <param name="sender">the object that sent the event</param>
        /// <param name="e"></param>
        private void OnPanTiltPanelMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and up events arriving after the pointer leaves the
            // panel, so a release outside it still reaches OnPanTiltPanelMouseUp.
            _bPanTiltIsMouseDown = true;
            _panTiltPanel.CaptureMouse();

            // calculate the control for the ptz 
            if (IsPositionValid(e.GetPosition(_panTiltPanel)))
            {
                PtzCommandEnum ptzCommand;
                ulong ulParam1;
                ulong ulParam2;
                // The bool result is ignored, since the method returns true on every path.
                GenerateCommandByMouseLocation(e.GetPosition(_panTiltPanel), out ptzCommand, out ulParam1, out ulParam2);
                SendPtzAction(ptzCommand, ulParam1, ulParam2);
            }
        }

        /// <summary>
        /// Raised when a mouse move happens on the pan and tilt control.
        /// </summary>
        /// <param name="sender">the object that sent the event</param>
        /// <param name="e"></param>
        private void OnPanTiltPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (_bPanTiltIsMouseDown)
            {

                // While the mouse is captured, positions outside the panel still arrive. They are
                // skipped here, so the speed ratios are only computed within the panel's bounds.
                if (IsPositionValid(e.GetPosition(_panTiltPanel)))
                {
                    PtzCommandEnum ptzCommand;
                    ulong ulParam1;
                    ulong ulParam2;
                    GenerateCommandByMouseLocation(e.GetPosition(_panTiltPanel), out ptzCommand, out ulParam1, out ulParam2);
                    SendPtzAction(ptzCommand, ulParam1, ulParam2);
                }
            }
        }

        private void OnPanTiltPanelMouseUp(object sender, MouseButtonEventArgs e)
        {
            {
                _bPanTiltIsMouseDown = false;
                // StopAll ignores the waiting flag, so this is sent even if an earlier command is
                // still awaiting its reply.
                SendPtzAction(PtzCommandEnum.StopAll, 0, 0);
                _panTiltPanel.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// GenerateCommandByMouseLocation
        /// </summary>
        /// <param name="ptMouse"></param>
        /// <param name="command"></param>
        /// <param name="nParam1"></param>
        /// <param name="nParam2"></param>
        /// <returns></returns>
        private bool GenerateCommandByMouseLocation(Point ptMouse, out PtzCommandEnum command, out ulong nParam1, out ulong nParam2) 
        {
            double dbPan;
            double dbTilt;
            bool bIsTop = false;
            bool bIsBottom = false;
            bool bIsLeft = false;
            bool bIsRight = false;
            double dbCurrentSpeed;
            double dbTempResult;

            dbPan = 0;
            dbTilt = 0;

            command = PtzCommandEnum.PtzReserved;
            nParam1 = 0;
            nParam2 = 0;

            // These values give the top-left corner that centres the square. On a 200 by 160 panel
            // they are 80 and 60, so the square spans X 80 to 120 and Y 60 to 100.
            double dbPanWidth = ( _panTiltPanel.ActualWidth/2.0) - (_cZoomBarWidth/2.0);
            double dbPanHeight =( _panTiltPanel.ActualHeight/2.0) - (_cZoomBarHeight/2.0);

            // The same square is used for the zoom test and as the reference for pan and tilt
            // speeds.
            Rect zoomBar  = new Rect(dbPanWidth, dbPanHeight, _cZoomBarWidth, _cZoomBarHeight);

            // process zoom
            if (zoomBar.Contains(ptMouse))
            {
                // check which side it is
                if (ptMouse.X < zoomBar.Left + zoomBar.Width / 2)
                {
                    // zoom in
                    SendPtzAction(PtzCommandEnum.ZoomIn, 0, 0);
                }
                else
                {
                    // zoom out
                    SendPtzAction(PtzCommandEnum.ZoomOut, 0, 0);
                }
                // The zoom command has already been sent here. The out values stay PtzReserved and
                // 0 for the caller, which still passes them on to SendPtzAction.
                return true;
            }

            //process pan and tilt

            Rect PanArea = zoomBar;
            // calculate which direction the mouse is pointing

            if (ptMouse.Y < PanArea.Top)
            {
                // A point can be both above or below and left or right of the square, which gives
                // a diagonal. A point lying on one of its edge lines sets none of the four flags
                // on that axis.
                bIsTop = true;
            }
            if (ptMouse.Y > PanArea.Bottom)
            {
                bIsBottom = true;
            }
            if (ptMouse.X < PanArea.Left)
            {
                bIsLeft = true;
            }
            if (ptMouse.X > PanArea.Right)
            {
                bIsRight = true;
            }

            // 0 is the slowest, 100 is the fastest
            if (bIsLeft == true)
            {
                dbTempResult = PanArea.Left - ptMouse.X;
                // The speed is the distance left of the square as a share of the gap to the
                // panel's left edge. On the 200-wide example, X 40 gives (80 − 40) / 80 × 100 =
                // 50, and X 0 gives 100.
                dbCurrentSpeed = (dbTempResult / (PanArea.Left - 0)) * 100;
                dbPan = (ulong)dbCurrentSpeed;
            }

            if (bIsRight == true)
            {
                dbTempResult = ptMouse.X - PanArea.Right;
                // On the right side the gap runs to the panel's right edge. With the square ending
                // at 120 on a 200-wide panel, X 160 gives 40 / 80 × 100 = 50.
                dbCurrentSpeed = (dbTempResult / (_panTiltPanel.ActualWidth - PanArea.Right)) * 100;
                // Casting to ulong truncates the fraction, so 49.9 becomes 49.
                dbPan = (ulong)dbCurrentSpeed;
            }

            if (bIsTop == true)
            {
                dbTempResult = PanArea.Top - ptMouse.Y;
                dbCurrentSpeed = (dbTempResult / (PanArea.Top - 0)) * 100;
                // Tilt uses the same scale vertically. With the square's top at 60, Y 15 gives 45
                // / 60 × 100 = 75.
                dbTilt = (ulong)dbCurrentSpeed;
            }
            if (bIsBottom == true)
            {
                dbTempResult = ptMouse.Y - PanArea.Bottom;
                dbCurrentSpeed = (dbTempResult / (_panTiltPanel.ActualHeight - PanArea.Bottom )) * 100;
                dbTilt = (ulong)dbCurrentSpeed;
            }


            // Left is checked before right and top before bottom. Diagonals put the pan speed in
            // nParam1 and the tilt speed in nParam2.
            if (bIsLeft == true)
            {
                // is it left and top
                if (bIsTop == true || bIsBottom == true)
                {
                    if (bIsTop == true)
                    {
                        command = PtzCommandEnum.PanLeftTiltUp;
                    }
                    else
                    {
                        command = PtzCommandEnum.PanLeftTiltDown;
                    }
                    nParam1 = (ulong)dbPan;
                    nParam2 = (ulong)dbTilt;
                }
                else // left
                {
                    command = PtzCommandEnum.PanLeft;
                    nParam1 = (ulong)dbPan;
                }
            }
            else if (bIsRight == true)
            {
                if (bIsTop == true || bIsBottom == true)
                {
                    if (bIsTop == true)
                    {
                        command = PtzCommandEnum.PanRightTiltUp;
                    }
                    else
                    {
                        command = PtzCommandEnum.PanRightTiltDown;
                    }
                    nParam1 = (ulong)dbPan;
                    nParam2 = (ulong)dbTilt;
                }
                else // Right
                {
                    command = PtzCommandEnum.PanRight;
                    nParam1 = (ulong)dbPan;
                }
            }
            else if (bIsTop == true)
            {
                // For a pure tilt, the tilt speed goes in nParam1 and nParam2 stays 0.
                command = PtzCommandEnum.TiltUp;
                nParam1 = (ulong)dbTilt;
            }
            else if (bIsBottom == true)
            {
                command = PtzCommandEnum.TiltDown;
                nParam1 = (ulong)dbTilt;
            }
            // If no direction flag was set, for example when the point lies on the square's edge
            // line, command stays PtzReserved with zero parameters.
            return true;
        }

        /// <summary>
        /// SendPtzAction
        /// </summary>
        /// <param name="command"></param>
        /// <param name="nParam1"></param>
        /// <param name="nParam2"></param>
        private void SendPtzAction(PtzCommandEnum command, ulong nParam1, ulong nParam2)
        {
            lock (this)
            {
                // this logic is to ensure that multiple ptz actions are not requested at the same time 
                // do to the the mouse events occuring at such a high rate 
                if (_bIsWaitingForPtzReply == false || command == PtzCommandEnum.StopAll)
                {
                    LiveCamera liveCamera;
                    liveCamera = SelectedDevice as LiveCamera;
                    // If there is no LiveCamera selected, nothing is sent and the waiting flag is
                    // left unchanged.
                    if (liveCamera == null)
                    {
                        return;
                    }
                    // Do we care if it is transfer sucessfully
                    PtzService.RequestPerformPtzAction(liveCamera.ContextId, command, nParam1, nParam2);
                    // Setting the flag after the send means that the next drag positions are
                    // dropped until OnPerformPtzCompleted runs.
                    _bIsWaitingForPtzReply = true;
                }
            }
        }


        private bool IsPositionValid(Point ptMouse)
        {
             // Rect.Contains includes the edges, so positions exactly on the panel's border count
             // as valid.
             Rect Area = new Rect (0, 0, _panTiltPanel.ActualWidth, _panTiltPanel.ActualHeight);

            if (Area.Contains(ptMouse))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region WCF Call Callbacks
        void OnPerformPtzCompleted(object sender, EventArgs e)
        {
            lock (this)
            {
                // This reopens SendPtzAction to the next command of any kind.
                _bIsWaitingForPtzReply = false;
            }
        }
        #endregion
		
        #region Overrides
        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // setting up PTZ controls
            _panTiltPanel = (Control)GetTemplateChild("_panTiltPanel");
            // The template must supply Control, ListBox and Slider parts with these exact names. A
            // missing part leaves the field null, and the subscription on the next line then
            // throws.
            this._panTiltPanel.MouseLeftButtonDown += new MouseButtonEventHandler(OnPanTiltPanelMouseDown);
            this._panTiltPanel.MouseMove += new MouseEventHandler(OnPanTiltPanelMouseMove);
            this._panTiltPanel.MouseLeftButtonUp += new MouseButtonEventHandler(OnPanTiltPanelMouseUp);

            _presetsListBox = (ListBox)GetTemplateChild("_presetsListBox");
            this._presetsListBox.MouseLeftButtonUp += new MouseButtonEventHandler(OnPresetMouseLeftButtonUp);

            _panSpeedSlider = (Slider)GetTemplateChild("_panSpeedSlider");
            this._panSpeedSlider.MouseLeftButtonUp += new MouseButtonEventHandler(OnPanSpeedChanged);

            
        }

        private void OnPresetMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The selection is read on button-up, after the ListBox has handled the click. A click
            // that selects nothing sends nothing.
            Preset preset = _presetsListBox.SelectedItem as Preset;
            
            if (preset != null)
            {
                // One click either stores the camera's current position under this number or moves
                // the camera to it.
                if (IsSetPresetMode)
                {
                    SendPtzAction(PtzCommandEnum.SetPreset, preset.PresetNumber, 0);
                }
                else
                {
                    SendPtzAction(PtzCommandEnum.MoveToPreset, preset.PresetNumber, 0);
                }
            }
        }

        private void OnPanSpeedChanged(object sender, MouseButtonEventArgs e)
        {
            // The slider value is truncated to a whole number, so 37.8 is sent as 37. The speed is
            // sent only when the left button is released over the slider, not as the value
            // changes.
            ulong nSpeed = (ulong)(_panSpeedSlider.Value);
            SendPtzAction(PtzCommandEnum.AutoPanSpeed, nSpeed, 0);
        }

        #endregion

        #region Static Properties

        private static System.Type s_thisType = typeof(PtzController);

        /// <summary>
        /// Identifies the PlaybackSetPresetMode dependency property.
        /// </summary>
        /// <returns>The identifier for the PlaybackSetPresetMode dependency property.</returns>
        public static readonly DependencyProperty IsSetPresetModeProperty =
            DependencyProperty.Register("IsSetPresetMode", typeof(bool), s_thisType, new PropertyMetadata(false));
        #endregion
    }
}
