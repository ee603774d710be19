// Stands in for Silverlight controls that WPF lacks or shapes otherwise: HyperlinkButton,
// System.Windows.Controls.SaveFileDialog (over WPF's Microsoft.Win32.SaveFileDialog) and
// PasswordBox.PasswordProperty (a bindable password, kept in step with the box).
using System.IO;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
    }

    public sealed class SaveFileDialog
    {
        private readonly Microsoft.Win32.SaveFileDialog _dialog = new Microsoft.Win32.SaveFileDialog();

        public string Filter
        {
            get { return _dialog.Filter; }
            set { _dialog.Filter = value; }
        }

        public bool? ShowDialog()
        {
            // Silverlight throws a SecurityException unless this runs from a user-initiated event;
            // this stub shows the dialog from any code.
            return _dialog.ShowDialog();
        }

        public Stream OpenFile()
        {
            return _dialog.OpenFile();
        }
    }

    public static class PasswordBoxExtensions
    {
        private static readonly DependencyProperty _passwordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordBoxExtensions),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        extension(PasswordBox)
        {
            public static DependencyProperty PasswordProperty
            {
                get { return _passwordProperty; }
            }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as PasswordBox;
            if (passwordBox == null) return;
            passwordBox.PasswordChanged -= OnPasswordChanged;
            if (passwordBox.Password != (string)e.NewValue)
                passwordBox.Password = (string)e.NewValue;
            passwordBox.PasswordChanged += OnPasswordChanged;
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            passwordBox.SetValue(_passwordProperty, passwordBox.Password);
        }
    }
}
