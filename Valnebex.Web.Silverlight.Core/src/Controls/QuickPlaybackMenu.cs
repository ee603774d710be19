/*
 * Builds a fixed context menu: a disabled, localized title, a separator, and eight entries from
 * ten seconds to sixty minutes back. Each entry's Tag holds its offset in seconds, and a click
 * passes that offset and the menu's DataContext to a new QuickPlaybackActivator.
 */
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Actions;
using Valnebex.Web.Silverlight.Core.Localization;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    /// <summary>
    /// Context menu to simplify quick playback of a camera
    /// on its video control.
    /// </summary>
    public class QuickPlaybackMenu : ContextMenu
    {
        public object Device { get; set; }

        /// <summary>
        /// Initializes a new instance of this class and initializes
        /// the contents of the menu.
        /// </summary>
        public QuickPlaybackMenu()
        {
            // The title item is disabled and gets no Click handler.
            this.Items.Add(this.CreateMenuItem("QuickPlayback"));
            this.Items.Add(new Separator());
            this.Items.Add(this.CreateMenuItem("SecondsBack10", 10));
            this.Items.Add(this.CreateMenuItem("SecondsBack30", 30));
            // Offsets are in seconds, so MinutesBack5 carries 300 and MinutesBack60 carries 3600.
            this.Items.Add(this.CreateMenuItem("MinutesBack1", 1 * 60));
            this.Items.Add(this.CreateMenuItem("MinutesBack2", 2 * 60));
            this.Items.Add(this.CreateMenuItem("MinutesBack5", 5 * 60));
            this.Items.Add(this.CreateMenuItem("MinutesBack10", 10 * 60));
            this.Items.Add(this.CreateMenuItem("MinutesBack30", 30 * 60));
            this.Items.Add(this.CreateMenuItem("MinutesBack60", 60 * 60));
        }

        private MenuItem CreateMenuItem(string header)
        {
            return new MenuItem { Header = LocalizationManager.Instance.LoadString(header), IsEnabled = false };
        }

        private MenuItem CreateMenuItem(string header, object tag)
        {
            var result = new MenuItem() { Header = LocalizationManager.Instance.LoadString(header), Tag = tag };
            result.Click += OnMenuItemClick;
            return result;
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // Tag holds the boxed int given to CreateMenuItem, which is unboxed here.
            var delta = (int)(menuItem.Tag as int?);
            var activator = new QuickPlaybackActivator();
            // A fresh activator is created for each click, and the menu itself is passed along
            // with the offset and DataContext.
            activator.Activate(delta, DataContext, this);
        }
    }
}
