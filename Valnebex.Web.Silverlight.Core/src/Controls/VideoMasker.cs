/*
 * Draws grey rectangles over cells of a grid to hide parts of a video, driven by a bitmap of
 * blocks. Any change to the four masking properties, or to the control's size, runs SetBlocks,
 * which clears all children, rows and columns and rebuilds them. The grid gets BlocksPerRow equal
 * columns and BlocksPerColumn equal rows, and a rectangle goes into each cell whose bit is set in
 * BlockMapBytes. Nothing is drawn when UseMasking is 0, the map is null or empty, or either block
 * count is 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class VideoMasker : Grid
    {
        public VideoMasker()
        {
            this.SizeChanged += this.OnMaskerSizeChanged;
            this.SetBlocks();
        }

        private static readonly Type s_ThisType = typeof(VideoMasker);

        #region Dependency Properties
        public int UseMasking
        {
            get { return (int)this.GetValue(UseMaskingProperty); }
            set { this.SetValue(UseMaskingProperty, value); }
        }

        /// <summary>
        /// Defaults to 1, so masking is drawn unless the value is 0; any value other than 0 counts
        /// as on.
        /// </summary>
        public static readonly DependencyProperty UseMaskingProperty =
               DependencyProperty.Register("UseMasking", typeof(int), s_ThisType,
               new PropertyMetadata(OneMasking, OnMaskingBlocksChanged));

        public byte[] BlockMapBytes
        {
            get { return (byte[])this.GetValue(BlockMapBytesProperty); }
            set { this.SetValue(BlockMapBytesProperty, value); }
        }

        public static readonly DependencyProperty BlockMapBytesProperty =
               DependencyProperty.Register("BlockMapBytes", typeof(byte[]), s_ThisType,
               new PropertyMetadata(null, OnMaskingBlocksChanged));

        public int BlocksPerRow
        {
            get { return (int)this.GetValue(BlocksPerRowProperty); }
            set { this.SetValue(BlocksPerRowProperty, value); }
        }

        /// <summary>
        /// Number of columns, that is, blocks across one row; the default of 0 keeps the grid
        /// empty.
        /// </summary>
        public static readonly DependencyProperty BlocksPerRowProperty =
               DependencyProperty.Register("BlocksPerRow", typeof(int), s_ThisType,
               new PropertyMetadata(0, OnMaskingBlocksChanged));

        public int BlocksPerColumn
        {
            get { return (int)this.GetValue(BlocksPerColumnProperty); }
            set { this.SetValue(BlocksPerColumnProperty, value); }
        }

        /// <summary>
        /// Number of rows; the default of 0 keeps the grid empty.
        /// </summary>
        public static readonly DependencyProperty BlocksPerColumnProperty =
               DependencyProperty.Register("BlocksPerColumn", typeof(int), s_ThisType,
               new PropertyMetadata(0, OnMaskingBlocksChanged));

        #endregion
        private static void OnMaskingBlocksChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((VideoMasker)sender).SetBlocks();
        }

        private static void OnVideoSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((VideoMasker)sender).SetBlocks();
        }

        private void OnMaskerSizeChanged(object sender, EventArgs e)
        {
            this.SetBlocks();
        }

        private void SetBlocks()
        {
            Grid ctrl = this;
            // Clearing first means a call that returns early leaves the grid empty rather than
            // showing an earlier mask.
            ctrl.Children.Clear();
            ctrl.ColumnDefinitions.Clear();
            ctrl.RowDefinitions.Clear();

            if (this.UseMasking == OneNoMasking)
                return;

            if (this.BlockMapBytes == null || this.BlockMapBytes.Length == 0)
                return;

            if (this.BlocksPerRow == 0 || this.BlocksPerColumn == 0)
                return;

            // Definitions added without sizes default to star sizing, so each block takes an equal
            // share of the control's width and height.
            for (int col = 0; col < this.BlocksPerRow; col++)
                ctrl.ColumnDefinitions.Add(new ColumnDefinition());
            for (int row = 0; row < this.BlocksPerColumn; row++)
                ctrl.RowDefinitions.Add(new RowDefinition());

            // For BlocksPerRow 4, BlocksPerColumn 2 and the single byte 0xF0, bits 0 to 3 are set,
            // so the four cells of row 0 are covered and row 1 stays clear.
            for (int row = 0; row < this.BlocksPerColumn; row++)
                for (int col = 0; col < this.BlocksPerRow; col++)
                    if (this.IsBlockSetInBlockmap(col, row))
                    {
                        var rect = new Rectangle();
                        rect.Fill = s_Brush;
                        rect.Stroke = s_Brush;
                        rect.StrokeThickness = 1;
                        Grid.SetColumn(rect, col);
                        Grid.SetRow(rect, row);
                        ctrl.Children.Add(rect);
                    }
        }

        /// <summary>
        /// Bits are row-major and most significant bit first. For BlocksPerRow 22, row 1 col 3, the
        /// bit index is 25, so byte 3 and mask 0x80 &gt;&gt; 1 = 0x40. BlockMapBytes should hold at least
        /// ceil(BlocksPerRow * BlocksPerColumn / 8) bytes; bits past its end count as unset.
        /// </summary>
        private bool IsBlockSetInBlockmap(int col, int row)
        {
            uint idx;

            uint testByte = 0x80;
            int byteNum;
            int bitNum = row * this.BlocksPerRow + col;
            byteNum = bitNum / 8;
            idx = (uint)(bitNum % 8);
            testByte >>= (int)idx;
            if (byteNum >= this.BlockMapBytes.Length)
                return false;
            return (this.BlockMapBytes[byteNum] & testByte) != 0;
        }

        /// <summary>
        /// One shared opaque grey brush, used for both the fill and the stroke of every block.
        /// </summary>
        private static readonly Brush s_Brush = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120));

        private const int OneMasking = 1;
        private const int OneNoMasking = 0;
    }
}
