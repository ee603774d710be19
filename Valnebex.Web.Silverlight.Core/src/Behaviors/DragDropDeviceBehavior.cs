/*
 * Lets a user drag the data behind an element and drop it on a named target. Pressing the left
 * button arms a drag, and the first mouse move then adds a ContentPresenter showing the element's
 * DataContext through a template to the nearest ancestor marked with IsDragHost, and captures the
 * mouse on it. From then on the presenter's own mouse events take over: each move shifts it by the
 * pointer's travel and tells the drop host whether it lies under the pointer, and releasing over
 * the drop host hands the content to it. Every way out ends in ResetDragInfo, which unhooks the
 * presenter and removes it from the host.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Valnebex.Web.Silverlight.Core.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    public class DragDropDeviceBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty CanDragDropProperty = DependencyProperty.Register("CanDragDrop", typeof(bool), typeof(DragDropDeviceBehavior), new PropertyMetadata(true));

        /// <summary>
        /// True while the last pointer position, taken relative to the drop host, lay within its
        /// bounds; OnDragEnd calls DropExecute only when it is set.
        /// </summary>
        private bool _bIsUnderDropHost;
        private bool _bIsDragged;
        /// <summary>
        /// The presenter created for the current drag; while it is non-null, OnAssociatedMouseMove
        /// creates no second one.
        /// </summary>
        private UIElement _draggedSource;
        private Point _ptOrigin;
        /// <summary>
        /// Last pointer position in drag-host coordinates, from which each move's delta is taken.
        /// </summary>
        private Point _ptCurrent;

        /// <summary>
        /// Attached flag marking the ancestor that hosts the drag visual; GetDragHostRoot stops at
        /// the first ancestor where it is true, and that ancestor is cast to Panel when the
        /// presenter is added or removed.
        /// </summary>
        public static readonly DependencyProperty IsDragHostProperty =
            DependencyProperty.RegisterAttached("IsDragHost", typeof(bool), typeof(DragDropDeviceBehavior), new PropertyMetadata(false));
        public static bool GetIsDragHost(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragHostProperty);
        }

        public static void SetIsDragHost(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragHostProperty, value);
        }

        public bool CanDragDrop
        {
            get { return (bool)GetValue(CanDragDropProperty); }
            set { SetValue(CanDragDropProperty, value); }
        }
        /// <summary>
        /// Key looked up in the drag host's Resources for the DataTemplate that renders the dragged
        /// content.
        /// </summary>
        public string DragDropTemplateKey { get; set; }
        /// <summary>
        /// Name resolved with FindName on the drag host; the element found takes part in
        /// highlighting and dropping when it implements IDropHighlight.
        /// </summary>
        public string DropHostName { get; set; }

        /// <summary>
        /// Called when behaviors are attached.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += OnAssociatedMouseDown;
            this.AssociatedObject.MouseMove += OnAssociatedMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnAssociatedMouseUp;
            this.AssociatedObject.LostMouseCapture += OnAssociatedLostMouseCapture;
        }

        /// <summary>
        /// Called when behaviors are detaching.
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseLeftButtonDown -= OnAssociatedMouseDown;
            this.AssociatedObject.MouseMove -= OnAssociatedMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnAssociatedMouseUp;
            this.AssociatedObject.LostMouseCapture -= OnAssociatedLostMouseCapture;
            base.OnDetaching();
        }

        private void OnAssociatedMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool bCanDragDrop = GetCanDragDrop(AssociatedObject);
            if (!bCanDragDrop)
                return;

            // The drag is only armed here; a press and release without movement creates no visual,
            // because the visual is built in OnAssociatedMouseMove.
            _bIsDragged = true;
        }

        private void OnAssociatedMouseMove(object sender, MouseEventArgs e)
        {
            if (_bIsDragged && _draggedSource == null)
            {
                FrameworkElement dragHost = GetDragHostRoot(sender as DependencyObject);
                // Pointer position in drag-host coordinates; the transform below offsets the
                // presenter by exactly this amount.
                _ptOrigin = e.GetPosition(dragHost);

                TranslateTransform transform = new TranslateTransform();
                transform.X = _ptOrigin.X;
                transform.Y = _ptOrigin.Y;
                _ptCurrent = _ptOrigin;

                ContentPresenter presenter = new ContentPresenter();
                presenter.HorizontalAlignment = HorizontalAlignment.Stretch;
                presenter.VerticalAlignment = VerticalAlignment.Stretch;
                ((Panel)dragHost).Children.Add(presenter);
                BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding());
                // The dragged element's DataContext becomes the presenter's Content, which
                // OnDragDelta and OnDragEnd read back as the drag payload.
                presenter.Content = ((FrameworkElement)sender).DataContext;
                presenter.ContentTemplate = dragHost.Resources[DragDropTemplateKey] as DataTemplate;
                presenter.Width = double.NaN;

                _draggedSource = presenter;
                _draggedSource.RenderTransform = transform;
                // From here the presenter's handlers drive the drag; capturing the mouse keeps its
                // move and button-up events arriving while the pointer is outside it.
                _draggedSource.MouseMove += OnDragDelta;
                _draggedSource.MouseLeftButtonUp += OnDragEnd;
                _draggedSource.LostMouseCapture += OnDragInterrupted;
                _draggedSource.CaptureMouse();
            }
        }

        private void OnAssociatedMouseUp(object sender, MouseEventArgs e)
        {
            // ResetDragInfo also removes a drag visual if one still exists.
            _bIsDragged = false;
            ResetDragInfo(sender);
        }

        private void OnAssociatedLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture before the presenter takes it disarms the drag, so a later move does
            // not start one.
            _bIsDragged = false;
        }

        private void OnDragDelta(object sender, MouseEventArgs e)
        {
            if (_draggedSource == null)
                return;

            if (!string.IsNullOrEmpty(DropHostName))
            {
                FrameworkElement dragHost = GetDragHostRoot(sender as DependencyObject);
                FrameworkElement dropHost = dragHost.FindName(DropHostName) as FrameworkElement;
                if (dropHost is IDropHighlight)
                {
                    Point ptDropHost = e.GetPosition(dropHost);
                    // Edges count as inside; for a 200 by 100 drop host and a pointer at (150,
                    // 120) relative to it, Y exceeds ActualHeight and the flag is false.
                    _bIsUnderDropHost = ptDropHost.X >= 0 && ptDropHost.X <= dropHost.ActualWidth && ptDropHost.Y >= 0 && ptDropHost.Y <= dropHost.ActualHeight;
                    IDropHighlight highlight = (IDropHighlight)dropHost;
                    highlight.DoHighlight(_bIsUnderDropHost);
                    if (_bIsUnderDropHost)
                    {
                        highlight.SendMousePositionAccordingToContol(ptDropHost, new DragEventArgs(((ContentPresenter)sender).Content, e));
                    }
                }

                // The presenter moves by the pointer's travel since the last event: from (100, 50)
                // to (110, 45) the transform shifts by (10, -5).
                Point ptNew = e.GetPosition(dragHost);
                double deltaX = ptNew.X - _ptCurrent.X;
                double deltaY = ptNew.Y - _ptCurrent.Y;
                _ptCurrent = ptNew;

                TranslateTransform transform = _draggedSource.RenderTransform as TranslateTransform;
                transform.X += deltaX;
                transform.Y += deltaY;
            }
        }

        private void OnDragEnd(object sender, MouseButtonEventArgs e)
        {
            if (_draggedSource != null)
            {
                FrameworkElement dragHost = GetDragHostRoot(sender as DependencyObject);
                // A release away from the drop host skips the drop and just clears the drag.
                if (dragHost != null && _bIsUnderDropHost)
                {
                    FrameworkElement dropHost = dragHost.FindName(DropHostName) as FrameworkElement;
                    if (dropHost is IDropHighlight)
                    {
                        ((IDropHighlight)dropHost).DoHighlight(false);
                        ((IDropHighlight)dropHost).DropExecute(sender, new DragDropEndEventArgs(((ContentPresenter)sender).Content, e));
                    }
                }
                ResetDragInfo(sender);
            }
        }

        private void OnDragInterrupted(object sender, MouseEventArgs e)
        {
            ResetDragInfo(sender);
        }

        private void ResetDragInfo(object sender)
        {
            _bIsDragged = false;
            _bIsUnderDropHost = false;
            if (_draggedSource != null)
            {
                // Unhooking OnDragInterrupted before releasing capture keeps the LostMouseCapture
                // raised by the release from re-entering this method.
                _draggedSource.LostMouseCapture -= OnDragInterrupted;
                _draggedSource.ReleaseMouseCapture();
                _draggedSource.MouseMove -= OnDragDelta;
                _draggedSource.MouseLeftButtonUp -= OnDragEnd;

                // sender is either the presenter or the associated element, and the host is found
                // by walking up from it; when no host is found, the presenter stays in the panel
                // and the field keeps its value.
                FrameworkElement dragHost = GetDragHostRoot(sender as DependencyObject);
                if (dragHost != null)
                {
                    ((Panel)dragHost).Children.Remove(_draggedSource);
                    _draggedSource = null;
                }
            }
        }

        private bool GetCanDragDrop(DependencyObject obj)
        {
            return true;
        }

        /// <summary>
        /// Walks visual parents starting above obj, so obj itself is never tested; returns null
        /// when no ancestor has IsDragHost set, or when the match is not a FrameworkElement.
        /// </summary>
        private static FrameworkElement GetDragHostRoot(DependencyObject obj)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null && !GetIsDragHost(parent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as FrameworkElement;
        }
    }
}
