/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// Interaction logic for ManagerServiceStatusControl.xaml
    /// </summary>
    public partial class ManagerServiceStatusControl : UserControl
    {
        public ManagerServiceStatusControl()
        {
            InitializeComponent();
        }
    }
}
