/*
 * A user control whose elements are all defined in its XAML; the constructor only loads that
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// Interaction logic for SqlServiceStatusControl.xaml
    /// </summary>
    public partial class SqlServiceStatusControl : UserControl
    {
        public SqlServiceStatusControl()
        {
            InitializeComponent();
        }
    }
}
