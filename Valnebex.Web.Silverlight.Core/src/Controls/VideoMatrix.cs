using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;
using Valnebex.Web.Silverlight.Core.DomainModel.Playback;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;
using Valnebex.Web.Silverlight.Core.Presentation;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    /// <summary>
    /// The grid of video tiles (1, 4, 6, 9 or 16). Each tile shows one item (live camera or
    /// microphone, playback camera or group, or a playback waiting for its time) with the data
    /// template its DataTemplate attribute names; putting an item in a tile starts its stream and
    /// taking it out stops it. Tiles are numbered from 0, row by row; a click selects a tile.
    /// </summary>
    public class VideoMatrix : Grid
    {
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(int), typeof(VideoMatrix),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSizeChanged));

        /// <summary>
        /// Quality asked for the live streams started here.
        /// </summary>
        public static readonly DependencyProperty QualityProperty =
            DependencyProperty.Register("Quality", typeof(ulong), typeof(VideoMatrix), new PropertyMetadata(0UL));

        private readonly List<VideoMatrixItem> _tiles = new List<VideoMatrixItem>();
        private VideoMatrixItem _selectedTile;

        public VideoMatrix()
        {
            PreviousSize = 1;
            ArrangeTiles(1);
        }

        public int Size
        {
            get { return (int)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public int PreviousSize { get; private set; }

        public ulong Quality
        {
            get { return (ulong)GetValue(QualityProperty); }
            set { SetValue(QualityProperty, value); }
        }

        public object SelectedItem
        {
            get { return _selectedTile != null ? _selectedTile.Content : null; }
            set
            {
                int index = FindIndexForItem(value);
                SelectTile(index >= 0 ? _tiles[index] : null);
            }
        }

        /// <summary>
        /// Into the selected tile, else the first empty one, else the first.
        /// </summary>
        public void AddItem(object item)
        {
            VideoMatrixItem tile = _selectedTile ?? _tiles.Find(t => t.Content == null) ?? _tiles[0];
            AddItem(item, _tiles.IndexOf(tile));
        }

        /// <summary>
        /// Into the given tile (from 0; a negative one chooses as AddItem(item) does), replacing
        /// and stopping what was there.
        /// </summary>
        public void AddItem(object item, int tile)
        {
            if (tile < 0 || tile >= _tiles.Count)
            {
                if (tile < 0)
                {
                    AddItem(item);
                }
                return;
            }

            VideoMatrixItem matrixItem = _tiles[tile];
            if (matrixItem.Content != null)
            {
                StopItem(matrixItem.Content);
            }
            Show(matrixItem, item);
            StartItem(item);
        }

        public void RemoveItem(object item)
        {
            int index = FindIndexForItem(item);
            if (index < 0)
            {
                return;
            }

            EmptyTile(_tiles[index]);
        }

        public void RemoveAllItems()
        {
            foreach (VideoMatrixItem tile in _tiles)
            {
                EmptyTile(tile);
            }
        }

        /// <summary>
        /// Stops the item's stream and starts it again in the same tile.
        /// </summary>
        public void RestartItem(object item)
        {
            object shown = FindMatchingItem(item);
            if (shown == null)
            {
                return;
            }

            StopItem(shown);
            StartItem(shown);
        }

        /// <summary>
        /// The item shown in a tile that equals the given one (same device), or null.
        /// </summary>
        public object FindMatchingItem(object item)
        {
            int index = FindIndexForItem(item);
            return index >= 0 ? _tiles[index].Content : null;
        }

        public int FindIndexForItem(object item)
        {
            if (item == null)
            {
                return -1;
            }
            return _tiles.FindIndex(t => t.Content != null && t.Content.Equals(item));
        }

        public bool IsItemActive(object item)
        {
            return FindIndexForItem(item) >= 0;
        }

        /// <summary>
        /// Selects the tile (from 0); a tile out of range clears the selection.
        /// </summary>
        public void SetCurrentRectangle(int tile)
        {
            SelectTile(tile >= 0 && tile < _tiles.Count ? _tiles[tile] : null);
        }

        /// <summary>
        /// Puts the camera's tile on hold for a playback time, starting from the last frame shown.
        /// </summary>
        public void ActivatePlaybackForLiveDevice(LiveCamera liveCamera)
        {
            int index = FindIndexForItem(liveCamera);
            if (index < 0)
            {
                return;
            }

            LiveCamera shown = (LiveCamera)_tiles[index].Content;
            AddItem(new PlaybackDeviceWaitingForTimeSelection { SourceDevice = shown, SelectedTime = shown.LastFrameTime }, index);
        }

        private void StartItem(object item)
        {
            if (item is LiveCamera)
            {
                StreamsManager.Instance.ActivateLiveVideo((LiveCamera)item, Quality, VideoSettings.Intance.ForceFlags);
            }
            else if (item is LiveMicrophone)
            {
                StreamsManager.Instance.ActivateLiveAudio((LiveMicrophone)item);
            }
            else if (item is PlaybackCamera)
            {
                StreamsManager.Instance.ActivatePlaybackCamera((PlaybackCamera)item);
            }
            else if (item is PlaybackGroup)
            {
                StreamsManager.Instance.ActivatePlaybackGroup((PlaybackGroup)item);
            }
        }

        private void StopItem(object item)
        {
            if (item is LiveCamera || item is LiveMicrophone || item is PlaybackCamera || item is PlaybackGroup)
            {
                StreamsManager.Instance.DeactivateStream(item);
            }
        }

        private void Show(VideoMatrixItem tile, object item)
        {
            tile.Content = item;
            tile.ContentTemplate = null;
            if (item != null)
            {
                DataTemplateAttribute template = (DataTemplateAttribute)Attribute.GetCustomAttribute(item.GetType(), typeof(DataTemplateAttribute));
                if (template != null)
                {
                    tile.ContentTemplate = TryFindResource(template.Key) as DataTemplate;
                }
            }
        }

        /// <summary>
        /// Takes the item out of the tile, then stops its stream.
        /// </summary>
        private void EmptyTile(VideoMatrixItem tile)
        {
            object shown = tile.Content;
            if (shown != null)
            {
                Show(tile, null);
                StopItem(shown);
            }
        }

        private void SelectTile(VideoMatrixItem tile)
        {
            if (_selectedTile != null)
            {
                _selectedTile.IsSelected = false;
            }
            _selectedTile = tile;
            if (_selectedTile != null)
            {
                _selectedTile.IsSelected = true;
            }
        }

        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoMatrix matrix = (VideoMatrix)d;
            matrix.PreviousSize = (int)e.OldValue;
            matrix.ArrangeTiles((int)e.NewValue);
        }

        /// <summary>
        /// Lays out the tiles for the size; tiles beyond the new size are emptied (their streams stopped).
        /// </summary>
        private void ArrangeTiles(int size)
        {
            if (size < 1)
            {
                size = 1;
            }
            int columns = (int)Math.Ceiling(Math.Sqrt(size));
            int rows = (size + columns - 1) / columns;

            while (_tiles.Count > size)
            {
                VideoMatrixItem last = _tiles[_tiles.Count - 1];
                EmptyTile(last);
                if (last == _selectedTile)
                {
                    SelectTile(null);
                }
                _tiles.Remove(last);
                Children.Remove(last);
            }
            while (_tiles.Count < size)
            {
                VideoMatrixItem tile = new VideoMatrixItem { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
                tile.PreviewMouseLeftButtonDown += (sender, args) => SelectTile((VideoMatrixItem)sender);
                _tiles.Add(tile);
                Children.Add(tile);
            }

            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            for (int i = 0; i < rows; i++)
            {
                RowDefinitions.Add(new RowDefinition());
            }
            for (int i = 0; i < columns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < _tiles.Count; i++)
            {
                SetRow(_tiles[i], i / columns);
                SetColumn(_tiles[i], i % columns);
            }
        }
    }
}
