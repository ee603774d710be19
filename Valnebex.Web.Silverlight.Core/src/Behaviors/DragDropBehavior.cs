/*
 * Lets the user drag an element with the left mouse button inside the nearest ancestor whose
 * IsHost attached property is true, optionally dragging a copy built from a DataTemplate in that
 * host's resources. The element can be dropped onto a named element that implements
 * IDropHighlight. DragStart sets up a TranslateTransform, hooks MouseMove and MouseLeftButtonUp on
 * the dragged object and captures the mouse. DragDelta moves the transform and updates the drop
 * highlight. DragComplete unhooks, releases capture, removes the dragged object from the host's
 * children and, when released over the drop host, raises DragDropEnd and calls DropExecute. The X,
 * Y and isUnderDropHost fields carry state between these handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Valnebex.Web.Silverlight.Core.Interactivity;

namespace Valnebex.Web.Silverlight.Core.Behaviors
{
    public class DragDropBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Last pointer position in host coordinates. NaN means no move has been seen yet in the
        /// current drag, and DragComplete resets both to NaN.
        /// </summary>
        double x = double.NaN, y = double.NaN;
        /// <summary>
        /// Set by each DragDelta and read by DragComplete to decide whether the release counts as a
        /// drop.
        /// </summary>
        bool isUnderDropHost = false;

        /// <summary>
        /// Marks the ancestor that hosts dragging; FindDragDropHost stops at the first element
        /// above the dragged one where this is true.
        /// </summary>
        public static readonly DependencyProperty IsHostProperty =
            DependencyProperty.RegisterAttached("IsHost", typeof(bool), typeof(DragDropBehavior), new PropertyMetadata(false));

        public event EventHandler DragDropBegin;
        public event EventHandler<DragDropEndEventArgs> DragDropEnd;

        /// <summary>
        /// Read from the associated element on each mouse press; it defaults to true, so dragging
        /// is on unless turned off.
        /// </summary>
        public static readonly DependencyProperty CanDragDropProperty =
             DependencyProperty.RegisterAttached("CanDragDrop", typeof(bool), typeof(DragDropBehavior), new PropertyMetadata(true));

        public static bool GetIsHost(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHostProperty);
        }

        public static void SetIsHost(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHostProperty, value);
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Found with FindName on the host. When it is empty, no drop target is tracked and a
        /// release never counts as a drop.
        /// </summary>
        public string DropHostName { get; set; }

        /// <summary>
        /// Key of a DataTemplate in the host's Resources. When set, a ContentPresenter showing the
        /// element's DataContext is dragged instead of the element.
        /// </summary>
        public string DragDropTemplateKey { get; set; }

        public string HighlightDropHostStateName { get; set; }

        public string BaseStateName { get; set; }

        public static bool GetCanDragDrop(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDragDropProperty);
        }

        public static void SetCanDragDrop(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDragDropProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += DragStart;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= DragStart;
        }

        private void DragStart(object sender, MouseButtonEventArgs args)
        {
            if (DragDropBehavior.GetCanDragDrop(this.AssociatedObject))
            {
                UIElement dragObject = sender as UIElement;
                isUnderDropHost = false;

                //Find the drop host.
                FrameworkElement dragDropHost = FindDragDropHost(dragObject);
                Point dragDropHostPosition = args.GetPosition(dragDropHost);
                Point dragObjectPosition = args.GetPosition(dragObject);

                TranslateTransform offsetTransform = new TranslateTransform();
                // Host position minus element position gives the element's top-left corner in host
                // coordinates, then 2 more is subtracted: a pointer at (150,80) in the host and
                // (10,5) in the element gives (138,73).
                offsetTransform.X = dragDropHostPosition.X - dragObjectPosition.X - 2;
                offsetTransform.Y = dragDropHostPosition.Y - dragObjectPosition.Y - 2;

                if (!string.IsNullOrEmpty(DragDropTemplateKey))
                {
                    DataTemplate dragDropTemplate = GetDragDropTemplate(dragDropHost, this.DragDropTemplateKey);
                    if (dragDropTemplate != null)
                    {
                        //Construct the drag object.
                        ContentPresenter presenter = new ContentPresenter();
                        // The presenter is aligned top-left in the host, so the offset transform
                        // alone places it over the original element.
                        presenter.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        presenter.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        ((Panel)dragDropHost).Children.Add(presenter);

                        BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding());
                        // The copy shows the dragged element's DataContext through the template,
                        // and from here on dragObject refers to the presenter, not the original
                        // element.
                        presenter.Content = ((FrameworkElement)dragObject).DataContext;
                        presenter.ContentTemplate = dragDropTemplate;
                        dragObject = presenter;
                    }
                    else
                    {
                        // Thrown when a key is set but the lookup in the host's Resources yields
                        // null.
                        throw new ArgumentNullException("There are no template under root host of " + dragDropHost.ToString() + " type with key: " + this.DragDropTemplateKey);
                    }
                }

                // An existing TranslateTransform is kept, so an element dragged before continues
                // from where it was left; any other transform is replaced by the computed offset.
                dragObject.RenderTransform = dragObject.RenderTransform is TranslateTransform ? dragObject.RenderTransform : offsetTransform;
                dragObject.MouseMove += DragDelta;
                dragObject.MouseLeftButtonUp += DragComplete;
                // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to the dragged
                // object even when the pointer leaves it.
                dragObject.CaptureMouse();

                // The sender passed on is the associated element, even when a template copy is
                // dragged.
                OnDragDropBegin(sender);
            }
        }

        private void OnDragDropBegin(object sender)
        {
            if (DragDropBegin != null)
            {
                DragDropBegin(sender, new EventArgs());
            }
        }

        private void DragDelta(object sender, MouseEventArgs args)
        {
            FrameworkElement dragObject = sender as FrameworkElement;

            // Find the drag drop host and calculate the position of the mouse relative to it.
            FrameworkElement dragDropHost = FindDragDropHost(dragObject);
            Point dragHostPosition = args.GetPosition(dragDropHost);
            Point dragPosition = args.GetPosition(dragObject);

            // Find the mouse position difference since the last mouse position
            double x = dragHostPosition.X - X;
            // This is the movement since the previous move: if X was 100 and the pointer is now at
            // 112 in the host, the transform moves right by 12. On the first move X is NaN, so no
            // offset is applied and only the position is stored.
            double y = dragHostPosition.Y - Y;

            // Offset the item by the mouse difference if necessary
            if (!double.IsNaN(X))
                ((TranslateTransform)dragObject.RenderTransform).X += x;
            if (!double.IsNaN(Y))
                ((TranslateTransform)dragObject.RenderTransform).Y += y;

            // Update the last position
            X = dragHostPosition.X;
            Y = dragHostPosition.Y;

            // So see which droptarget in the Named host we are over
            // Then highlight it according to if we are over a drop target or not             
            if (!string.IsNullOrEmpty(DropHostName))
            {
                FrameworkElement dropHost = (FrameworkElement)dragDropHost.FindName(DropHostName);
                if (dropHost is IDropHighlight)
                {
                    Point dropPosition = args.GetPosition(dropHost);

                    // True when the pointer lies within the drop host's actual size, measured from
                    // the drop host's own top-left corner.
                    isUnderDropHost = (dropPosition.X >= 0 && dropPosition.X < dropHost.ActualWidth)
                                        && (dropPosition.Y >= 0 && dropPosition.Y <= dropHost.ActualHeight);

                    IDropHighlight dropHighlight = (IDropHighlight)dropHost;
                    dropHighlight.DoHighlight(isUnderDropHost);
                    if (isUnderDropHost)
                    {
                      // Sent only while over the drop host. The item is the template copy's
                      // Content, or the element's DataContext when the element itself is dragged.
                      dropHighlight.SendMousePositionAccordingToContol(dropPosition, new DragEventArgs(sender is ContentPresenter ? ((ContentPresenter)sender).Content : dragObject.DataContext, args));
                    }
                }
            }
        }

        private void DragComplete(object sender, MouseButtonEventArgs args)
        {
            UIElement dragObject = sender as UIElement;
            dragObject.MouseMove -= DragDelta;
            dragObject.MouseLeftButtonUp -= DragComplete;

            // Resetting to NaN makes the next drag's first move start fresh instead of jumping by
            // the distance from this drag's last point.
            this.X = double.NaN;
            this.Y = double.NaN;
            dragObject.ReleaseMouseCapture();

            if (isUnderDropHost)
            {
                var dragDropHost = (Panel)FindDragDropHost(dragObject);
                var dropHost = dragDropHost.FindName(DropHostName);
                if (dropHost is IDropHighlight)
                {
                    ((IDropHighlight)dropHost).DoHighlight(false);
                }

                // Takes the dragged object out of the host's children. DragDropEnd is then raised
                // with null mouse arguments, and only after that does DropExecute receive the
                // actual release arguments.
                dragDropHost.Children.Remove(dragObject);
                OnDragDropEnd(sender);

                if (dropHost is IDropHighlight)
                {
                    ((IDropHighlight)dropHost).DropExecute(sender, new DragDropEndEventArgs(sender is ContentPresenter ? ((ContentPresenter)sender).Content : ((FrameworkElement)sender).DataContext, (MouseEventArgs)args));
                }
            }
            else
            {
                // Outside the drop host, the dragged object is taken out of the host's children
                // and no end event is raised.
                var dragDropHost = (FindDragDropHost(dragObject) as Panel);
                dragDropHost.Children.Remove(dragObject);
            }
        }

        private static FrameworkElement FindDragDropHost(UIElement element)
        {
            //find host in direction from leaf to root
            DependencyObject currentElement = VisualTreeHelper.GetParent(element);
            while(currentElement != null && !GetIsHost(currentElement))
            {
                currentElement = VisualTreeHelper.GetParent(currentElement);
            }

            return currentElement as FrameworkElement;
        }

        private void OnDragDropEnd(object sender)
        {
            if (DragDropEnd != null)
            {
                DragDropEnd(sender, new DragDropEndEventArgs(sender is ContentPresenter ? ((ContentPresenter)sender).Content : ((FrameworkElement)sender).DataContext, null));
            }
        }

        private DataTemplate GetDragDropTemplate(UIElement resourceParent, string key)
        {
            // Looks only in the host's own Resources and casts whatever is found to DataTemplate.
            var resource = ((FrameworkElement)resourceParent).Resources[key];
            return (DataTemplate)resource;
        }
    }

    /// <summary>
    /// Passed to IDropHighlight during a drag, carrying the dragged data and the mouse arguments of
    /// that move.
    /// </summary>
    public class DragEventArgs : EventArgs
    {
        public DragEventArgs()
        {

        }

        public DragEventArgs(object dragItem, MouseEventArgs mouseEventArgs)
        {
            this.DragItem = dragItem;
            this.MouseEventArgs = mouseEventArgs;
        }
        public object DragItem { get; set; }

        public MouseEventArgs MouseEventArgs { get; set; }
    }

    /// <summary>
    /// Carries the dropped data; MouseEventArgs is null when raised through DragDropEnd.
    /// </summary>
    public class DragDropEndEventArgs : EventArgs
    {
        public object DragItem { get; set; }

        public MouseEventArgs MouseEventArgs { get; set; }

        public DragDropEndEventArgs()
        {

        }

        public DragDropEndEventArgs(object dragItem, MouseEventArgs mouseEventArgs)
        {
            this.DragItem = dragItem;
            this.MouseEventArgs = mouseEventArgs;
        }
    }
}
