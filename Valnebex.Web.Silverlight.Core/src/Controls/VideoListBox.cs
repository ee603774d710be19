/*
 * Lays out list items in a grid of Rows by Columns cells, filling left to right and then top to
 * bottom. After the template is applied, the ItemsPresenter's first layout pass rebuilds the row
 * and column definitions of its Grid panel and places every known container. Each new container is
 * placed at a shared cursor that then advances. Clearing a container removes its mapping and
 * places the remaining ones again from the first cell. Changing Rows or Columns also rebuilds the
 * definitions and places everything again. A dictionary maps each data item to its generated
 * container so the items can be walked and positioned again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class VideoListBox : ListBox
    {
        /// <summary>
        /// Every change runs OnRowsChanged, which rebuilds the panel's row definitions and places
        /// all items again.
        /// </summary>
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("RowsProperty", typeof(int), typeof(VideoListBox),
            new PropertyMetadata(OnRowsChanged));

        /// <summary>
        /// Every change runs OnColumnsChanged, which follows the same path as a change of Rows.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("ColumnsProperty", typeof(int), typeof(VideoListBox),
            new PropertyMetadata(OnColumnsChanged));

        /// <summary>
        /// Created on first use through ObjectToItemContainer; it holds only generated containers,
        /// never items that serve as their own container.
        /// </summary>
        private Dictionary<object, VideoListBoxItem> _objectToItemContainer;

        private ItemsPresenter _itemsPresenter;

        /// <summary>
        /// Placement cursor: the cell the next container goes to. ArrangePanel resets it to (0,0)
        /// and GoToNextIndex moves it.
        /// </summary>
        private int _lastColumnIndex;
        private int _lastRowIndex;

        public VideoListBox()
        {
            DefaultStyleKey = typeof(VideoListBox);
        }

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set
            {
                // Values below 1 set through this property are stored as 1, so Rows = 0 stores 1.
                if (value < 1)
                {
                    value = 1;
                }

                SetValue(RowsProperty, value);
            }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set
            {
                // Same clamp as Rows: Columns = -2 stores 1.
                if (value < 1)
                {
                    value = 1;
                }

                SetValue(ColumnsProperty, value);
            }
        }

        private IDictionary<object, VideoListBoxItem> ObjectToItemContainer
        {
            get
            {
                if (_objectToItemContainer == null)
                {
                    _objectToItemContainer = new Dictionary<object, VideoListBoxItem>();
                }

                return _objectToItemContainer;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Every key except Escape is marked handled before the base handler runs.
            if (e.Key != Key.Escape)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new VideoListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items already of type VideoListBoxItem act as their own container; every other item
            // gets a new one from GetContainerForItemOverride.
            return (item is VideoListBoxItem);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            VideoListBoxItem lbi = element as VideoListBoxItem;

            // Stays true unless a DisplayMemberPath binding supplies the content, which must then
            // not be overwritten by the raw item.
            bool bSet = true;

            // Items that are their own container are neither placed nor recorded here.
            if (lbi != item)
            {
                if (ItemTemplate != null)
                {
                    lbi.ContentTemplate = ItemTemplate;
                }
                else if (!String.IsNullOrEmpty(DisplayMemberPath))
                {
                    Binding binding = new Binding(DisplayMemberPath);
                    lbi.SetBinding(ContentControl.ContentProperty, binding);
                    bSet = false;
                }

                if (bSet)
                {
                    lbi.Content = item;
                }
                
                // Placed at the cursor, which then advances. With Columns = 3 and the cursor at
                // (2,0), this item goes to column 2, row 0, and the next one to column 0, row 1.
                ArrangeItem(lbi);

                // The indexer overwrites, so preparing the same item again replaces its earlier
                // container.
                ObjectToItemContainer[item] = lbi;
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            VideoListBoxItem lbi = element as VideoListBoxItem;

            // With no item given, the key falls back to the container's content, or to the
            // container itself when it has no content, to match what Prepare stored.
            if (item == null)
            {
                item = lbi.Content == null ? lbi : lbi.Content;
            }

            if (lbi != item)
            {
                ObjectToItemContainer.Remove(item);

                // Removing an item places the remaining containers again from cell (0,0), so no
                // gap is left and the cursor ends after the last remaining container.
                ArrangePanel();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // A template without a part named ItemsPresenter of this type throws here, either on
            // the cast or on the subscription below.
            _itemsPresenter = (ItemsPresenter)GetTemplateChild("ItemsPresenter");
            // The panel is a visual child only after layout, so the grid setup waits for the
            // presenter's LayoutUpdated.
            _itemsPresenter.LayoutUpdated += ItemsPresenter_LayoutUpdated;
        }

        protected void UpdateMeasure()
        {
            int iCount = 0;

            if (_itemsPresenter != null)
            {
                iCount = VisualTreeHelper.GetChildrenCount(_itemsPresenter);
            }

            Grid realContainer = new Grid();

            for (int i = 0; i < iCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(_itemsPresenter, i);

                // The presenter's Grid child is the items panel; children of any other type are
                // left alone.
                if (child is Grid)
                {
                    realContainer = (Grid)child;

                    // Definitions are cleared and rebuilt with default star sizes, so Rows = 2 and
                    // Columns = 3 give 2 equal rows and 3 equal columns.
                    realContainer.RowDefinitions.Clear();
                    
                    for (int j = 0; j < Rows; j++)
                    {
                        realContainer.RowDefinitions.Add(new RowDefinition());
                    }

                    realContainer.ColumnDefinitions.Clear();
                    
                    for (int k = 0; k < Columns; k++)
                    {
                        realContainer.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }
            }
        }

        protected void ArrangePanel()
        {
            // Placement restarts at (0,0) and follows the order of Items; items with no recorded
            // container are skipped and take no cell.
            _lastColumnIndex = 0;
            _lastRowIndex = 0;

            foreach (object item in Items)
            {
                VideoListBoxItem container = GetItemContainerForObject(item);

                if (container != null)
                {
                    ArrangeItem(container);
                }
            }
        }

        protected void ArrangeItem(VideoListBoxItem item)
        {
            item.SetValue(Grid.ColumnProperty, _lastColumnIndex);
            item.SetValue(Grid.RowProperty, _lastRowIndex);

            GoToNextIndex();
        }

        /// <summary>
        /// With Columns = 3 the cursor goes (0,0) → (1,0) → (2,0) → (0,1). The row keeps growing
        /// past Rows.
        /// </summary>
        protected void GoToNextIndex()
        {
            if (_lastColumnIndex < Columns - 1)
            {
                ++_lastColumnIndex;
            }
            else
            {
                _lastColumnIndex = 0;
                ++_lastRowIndex;
            }
        }

        /// <summary>
        /// Reverse step: with Columns = 3, (0,1) goes back to (2,0).
        /// </summary>
        protected void GoToPreviousIndex()
        {
            --_lastColumnIndex;

            if (_lastColumnIndex < 0)
            {
                _lastColumnIndex = Columns - 1;
                --_lastRowIndex;
            }
        }

        protected static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VideoListBox).OnRowsChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VideoListBox)d).OnColumnsChanged((int)e.OldValue, (int)e.NewValue);
        }

        internal virtual void OnColumnsChanged(int oldValue, int newValue)
        {
            // Definitions are rebuilt before items are placed, so the placement uses the new Rows
            // and Columns.
            UpdateMeasure();
            ArrangePanel();
        }

        internal virtual void OnRowsChanged(int oldValue, int newValue)
        {
            UpdateMeasure();
            ArrangePanel();
        }

        internal virtual void OnItemContainerStyleChanged(Style oldItemContainerStyle, Style newItemContainerStyle)
        {
            // Only containers with no style, or with the old container style, are considered; a
            // container with no style receives the new one.
            if (oldItemContainerStyle != newItemContainerStyle)
            {
                foreach (object item in Items)
                {
                    VideoListBoxItem container = GetItemContainerForObject(item);

                    if (container != null)
                    {
                        if (container.Style == null || oldItemContainerStyle == container.Style)
                        {
                            if (container.Style != null)
                            {
                                throw new System.NotSupportedException();
                            }

                            container.Style = newItemContainerStyle;
                        }
                    }
                }
            }
        }

        private void ItemsPresenter_LayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribed first so this runs for one layout pass only, because rebuilding the
            // definitions below triggers further layout passes.
            _itemsPresenter.LayoutUpdated -= ItemsPresenter_LayoutUpdated;

            _itemsPresenter = (ItemsPresenter)GetTemplateChild("ItemsPresenter");
            UpdateMeasure();
            ArrangePanel();
        }

        private VideoListBoxItem GetItemContainerForObject(object value)
        {
            // Items that are their own container are returned directly. Otherwise the mapping is
            // consulted, and the result is null when no container is recorded.
            VideoListBoxItem lbi = value as VideoListBoxItem;

            if (lbi == null)
            {
                ObjectToItemContainer.TryGetValue(value, out lbi);
            }

            return lbi;
        }

        private static void OnItemContainerStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VideoListBox).OnItemContainerStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
    }
}
