/*
 * Shows and hides a menu bar over this grid from mouse movement, by moving the grid between the
 * visual states MenuClosed, MenuOpenInBack and MenuOpenInFront. Entering the grid starts a short
 * show timer. Its tick opens the menu in back and starts a longer hide timer that closes it again.
 * Hovering the menu bar itself brings it to front and stops both timers, and leaving the bar
 * restarts the hide countdown. Leaving the grid cancels both timers and closes the menu if it was
 * opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Interactivity.Core;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class VideoController : Grid
    {
        /// <summary>
        /// Child control named _menuBar, looked up once on load; when it is not found, the mouse
        /// handlers return early and no menu state is ever entered.
        /// </summary>
        private Control _menuBar;
        /// <summary>
        /// Set when the show timer opens the menu; OnMouseLeave reads it to decide whether a
        /// MenuClosed transition is needed.
        /// </summary>
        private bool _bIsMenuBarVisible;

        private DispatcherTimer _showTimer;
        private DispatcherTimer _hideTimer;

        public VideoController()
        {
            Loaded += OnLoaded;

            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Prepare show & hide timers
            _showTimer = new DispatcherTimer();
            // The pointer must stay over the grid for 150 ms before the menu opens, because
            // OnMouseLeave stops this timer first.
            _showTimer.Interval = TimeSpan.FromMilliseconds(150);
            _showTimer.Tick += OnShowTimerTick;

            _hideTimer = new DispatcherTimer();
            // The menu closes 5 seconds after it opens, or 5 seconds after the pointer leaves the
            // bar.
            _hideTimer.Interval = TimeSpan.FromSeconds(5);
            _hideTimer.Tick += OnHideTimerTick;

            // Prepare menu bar (control)
            _menuBar = FindName("_menuBar") as Control;

            // The handlers that use the timers run only once _menuBar is non-null, which happens
            // only after the timers above exist.
            if (_menuBar != null)
            {
                _menuBar.MouseEnter += OnMenuBarMouseEnter;
                _menuBar.MouseLeave += OnMenuBarMouseLeave;
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (_menuBar == null)
            {
                return;
            }

            SetShowTimer();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // A leave event whose position still lies inside the grid's own rectangle is ignored,
            // so the menu stays as it is.
            Rect mouseBounds = new Rect(0, 0, ActualWidth, ActualHeight);

            if (mouseBounds.Contains(e.GetPosition(this)))
            {
                return;
            }
            
            if (_menuBar == null)
            {
                return;
            }

            if (_showTimer.IsEnabled)
            {
                _showTimer.Stop();
            }

            if (_hideTimer.IsEnabled)
            {
                _hideTimer.Stop();
            }

            if (_bIsMenuBarVisible)
            {
                ExtendedVisualStateManager.GoToElementState(this, "MenuClosed", true);
                _bIsMenuBarVisible = false;
            }
        }

        /// <summary>
        /// Both timers are stopped, so the menu stays in front for as long as the pointer is on the
        /// bar.
        /// </summary>
        private void OnMenuBarMouseEnter(object sender, MouseEventArgs e)
        {
            ExtendedVisualStateManager.GoToElementState(this, "MenuOpenInFront", true);

            if (_showTimer.IsEnabled)
            {
                _showTimer.Stop();
            }

            if (_hideTimer.IsEnabled)
            {
                _hideTimer.Stop();
            }
        }

        private void OnMenuBarMouseLeave(object sender, MouseEventArgs e)
        {
            ExtendedVisualStateManager.GoToElementState(this, "MenuOpenInBack", true);
            SetHideTimer();
        }

        private void OnShowTimerTick(object sender, EventArgs e)
        {
            // Stopped first so the tick fires once per entry rather than every 150 ms.
            _showTimer.Stop();
            
            ExtendedVisualStateManager.GoToElementState(this, "MenuOpenInBack", true);
            _bIsMenuBarVisible = true;
            
            SetHideTimer();
        }

        private void OnHideTimerTick(object sender, EventArgs e)
        {
            _hideTimer.Stop();

            ExtendedVisualStateManager.GoToElementState(this, "MenuClosed", true);
        }

        /// <summary>
        /// Stopping before starting makes every call restart the full interval, so repeated calls
        /// push the tick later.
        /// </summary>
        private void SetShowTimer()
        {
            if (_showTimer.IsEnabled)
            {
                _showTimer.Stop();
            }

            _showTimer.Start();
        }

        private void SetHideTimer()
        {
            if (_hideTimer.IsEnabled)
            {
                _hideTimer.Stop();
            }

            _hideTimer.Start();
        }
    }
}
