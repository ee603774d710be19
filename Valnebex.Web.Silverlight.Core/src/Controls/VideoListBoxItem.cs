/*
 * Gives VideoListBox's generated containers a default style keyed on this own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class VideoListBoxItem : ListBoxItem
    {
        public VideoListBoxItem()
        {
            DefaultStyleKey = typeof(VideoListBoxItem);
        }
    }
}
