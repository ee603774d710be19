/*
 * A user control whose elements are all defined in its XAML; the constructor only loads that
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// Interaction logic for WebServiceStatusControl.xaml
    /// </summary>
    public partial class WebServiceStatusControl : UserControl
    {
        public WebServiceStatusControl()
        {
            InitializeComponent();
        }
    }
}
