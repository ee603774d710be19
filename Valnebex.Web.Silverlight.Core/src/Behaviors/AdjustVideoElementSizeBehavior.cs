/*
 * Sizes and centers an element inside its visual parent, optionally matching the video's aspect
 * ratio to the nearest of 4:3, 16:9 or 16:10. The VideoWidth, VideoHeight and MaintainAspectRatio
 * attached properties are read from the element itself. A change to any of them, or a SizeChanged
 * of the parent found after attaching, calls AdjustSizeForVideoElement. That method works out
 * width, height and equal margins from the parent's ActualWidth and ActualHeight and writes them
 * onto the element. Nothing changes until both video dimensions are positive and the parent has a
 * nonzero size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    public class AdjustVideoElementSizeBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Both dimensions default to 0, and AdjustSizeForVideoElement returns early while either
        /// is 0 or less, so layout starts only once both are set.
        /// </summary>
        public static readonly DependencyProperty VideoWidthProperty = DependencyProperty.RegisterAttached("VideoWidth", typeof(double), typeof(AdjustVideoElementSizeBehavior), new PropertyMetadata((double)0, VideoWidthChanged));
        public static readonly DependencyProperty VideoHeightProperty = DependencyProperty.RegisterAttached("VideoHeight", typeof(double), typeof(AdjustVideoElementSizeBehavior), new PropertyMetadata((double)0, VideoHeightChanged));
        /// <summary>
        /// Defaults to true, so aspect-ratio fitting is on unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty MaintainAspectRatioProperty = DependencyProperty.RegisterAttached("MaintainAspectRatio", typeof(bool), typeof(AdjustVideoElementSizeBehavior), new PropertyMetadata(true, MaintainAspectRatioChanged));

        private const string s4on3AspectRatio = "1.33";
        private const string s16on9AspectRatio = "1.78";
        private const string s16on10AspectRatio = "1.60";

        /// <summary>
        /// Reference ratios that the computed video ratio is compared against, each rounded to two
        /// decimals.
        /// </summary>
        private const double d4on3AspectRatio = 1.33;
        private const double d16on9AspectRatio = 1.78;
        private const double d16on10AspectRatio = 1.60;

        /// <summary>
        /// The parent whose SizeChanged is subscribed; it is set at most once per attach and
        /// cleared on detach so the handler can be removed.
        /// </summary>
        private FrameworkElement _parentElement;

        public static double GetVideoWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(VideoWidthProperty);
        }

        public static void SetVideoWidth(DependencyObject obj, double value)
        {
            obj.SetValue(VideoWidthProperty, value);
        }

        public static double GetVideoHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(VideoHeightProperty);
        }

        public static void SetVideoHeight(DependencyObject obj, double value)
        {
            obj.SetValue(VideoHeightProperty, value);
        }

        public static bool GetMaintainAspectRatio(DependencyObject obj)
        {
            return (bool)obj.GetValue(MaintainAspectRatioProperty);
        }

        public static void SetMaintainAspectRatio(DependencyObject obj, bool value)
        {
            obj.SetValue(MaintainAspectRatioProperty, value);
        }
        protected override void OnAttached()
        {
            base.OnAttached();

            // The parent lookup is queued on the element's dispatcher rather than run here, so it
            // happens after the current dispatcher work, when the element may already have a
            // visual parent.
            AssociatedObject.Dispatcher.BeginInvoke((Action)RegisterToParnetEvents);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // The handler is removed only if a parent was found; clearing the field lets a later
            // attach look up the parent again.
            if (_parentElement != null)
            {
                _parentElement.SizeChanged -= OnParentSizeChanged;
            }
            _parentElement = null;
        }

        private void RegisterToParnetEvents()
        {
            // The guard stops the handler from being added twice. If no FrameworkElement parent
            // exists at that moment, nothing is subscribed and only property changes trigger
            // resizing.
            if (_parentElement == null)
            {
                _parentElement = FindParent(AssociatedObject);
                if (_parentElement != null)
                {
                    _parentElement.SizeChanged += OnParentSizeChanged;
                }
            }
        }

        private void OnParentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses AssociatedObject, so parent resizes only take effect when the attached
            // properties are set on the same element the behavior is attached to.
            AdjustSizeForVideoElement(AssociatedObject);
        }

        private static void VideoWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdjustSizeForVideoElement(d);
        }

        private static void VideoHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdjustSizeForVideoElement(d);
        }

        private static void MaintainAspectRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdjustSizeForVideoElement(d);
        }
        private static void AdjustSizeForVideoElement(DependencyObject d)
        {
            double width = 0;
            double height = 0;
            double availableWidth = 0;
            double availableHeight = 0;
            double dAspectRatio = 0;
            double dWidthFactor = 0;
            double dHeightFactor = 0;

            double videoWidth = AdjustVideoElementSizeBehavior.GetVideoWidth(d);
            double videoHeight = AdjustVideoElementSizeBehavior.GetVideoHeight(d);
            bool bMaintainAspectRatio = AdjustVideoElementSizeBehavior.GetMaintainAspectRatio(d);
            if (videoWidth <= 0 || videoHeight <= 0)
            {
                return;
            }

            // Looks up the parent each time instead of using _parentElement, because this static
            // path also runs for elements that only carry the attached properties.
            FrameworkElement parentElement = AdjustVideoElementSizeBehavior.FindParent(d);
            if (parentElement == null)
            {
                return;
            }

            FrameworkElement element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // The parent's size is read inside the posted callback, so ActualWidth and
            // ActualHeight are the values at the time it runs; the locals above are captured by
            // the lambda.
            Execute.Instance.PostToUiThread(param =>
            {
                availableWidth = parentElement.ActualWidth;
                availableHeight = parentElement.ActualHeight;
                if (availableWidth <= 0 || availableHeight <= 0)
                {
                    return;
                }

                // Without aspect ratio, the element fills the parent and the margins below come
                // out as 0.
                if (!bMaintainAspectRatio)
                {
                    width = availableWidth;
                    height = availableHeight;
                }
                else
                {
                    // When the width is more than twice the height, the height is doubled first:
                    // 1440x480 gives 1440/960 = 1.5, while 1920x1080 gives about 1.777.
                    if (videoHeight * 2 < videoWidth)
                    {
                        dAspectRatio = videoWidth / (videoHeight * 2);
                    }
                    else
                    {
                        dAspectRatio = videoWidth / videoHeight;
                    }

                    // Picks the reference ratio with the smallest distance; ties fall through to
                    // 4:3 because both comparisons are strict. 1.5 is 0.10 from 16:10, 0.17 from
                    // 4:3 and 0.28 from 16:9, so it becomes 16:10; 1.777 becomes 16:9.
                    if (Math.Abs(dAspectRatio - d16on10AspectRatio) < Math.Abs(dAspectRatio - d16on9AspectRatio) &&
                        Math.Abs(dAspectRatio - d16on10AspectRatio) < Math.Abs(dAspectRatio - d4on3AspectRatio))
                    {
                        dWidthFactor = 16;
                        dHeightFactor = 10;
                    }
                    else if (Math.Abs(dAspectRatio - d16on9AspectRatio) < Math.Abs(dAspectRatio - d4on3AspectRatio) &&
                        Math.Abs(dAspectRatio - d16on9AspectRatio) < Math.Abs(dAspectRatio - d16on10AspectRatio))
                    {
                        dWidthFactor = 16;
                        dHeightFactor = 9;
                    }
                    else
                    {
                        dWidthFactor = 4;
                        dHeightFactor = 3;
                    }

                    // Fills the width first and shrinks only if the height would overflow. In an
                    // 800x600 parent, 16:9 gives 800x450. In an 800x400 parent, 450 exceeds 400,
                    // so the height becomes 400 and the width 400*16/9, about 711.1.
                    width = availableWidth;
                    height = availableWidth * dHeightFactor / dWidthFactor;
                    if (height > availableHeight)
                    {
                        height = availableHeight;
                        width = height * dWidthFactor / dHeightFactor;
                    }
                }

                element.Width = width;
                element.Height = height;

                // Equal margins on opposite sides center the element: 800x450 inside 800x600 gives
                // left and right 0, top and bottom 75.
                Thickness margins = new Thickness((availableWidth - width) / 2, (availableHeight - height) / 2, (availableWidth - width) / 2, (availableHeight - height) / 2);
                element.Margin = margins;
            }, null);
        }

        private static FrameworkElement FindParent(DependencyObject d)
        {
            // Only the direct visual parent counts; the result is null if there is none or it is
            // not a FrameworkElement.
            return VisualTreeHelper.GetParent(d) as FrameworkElement;
        }
    }
}
