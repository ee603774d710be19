using System;
using System.Diagnostics;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Win32;
using ProtectorSystemMonitor.Resources;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// Shows the certificate that ProtectorNet serves, and replaces the certificate of both servers
    /// (their http.sys bindings on HostPort and SMHostPort) with a loaded PFX or a new self-signed
    /// one; it can also store the certificate's root CA in the machine's Trusted Root store. Opened
    /// only in an elevated copy (MainWindow.SSLMenu_Click).
    /// </summary>
    public partial class SSLCertificateManager : Window
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SSLCertificateManager));

        private X509Certificate2 current;

        public SSLCertificateManager()
        {
            InitializeComponent();

            txtSubjectName.Text = "CN=" + Environment.MachineName;

            // The current certificate is read from ProtectorNet's port and a new one is bound to
            // both ports, so both services must be running.
            if (!IsRunning(MainWindow.WebMonitor) || !IsRunning(MainWindow.ManagerMonitor))
                lblWarning.Visibility = Visibility.Visible;

            ShowCurrentCertificate();
        }

        private static bool IsRunning(SystemServiceMonitor monitor)
        {
            try
            {
                using (var sc = new ServiceController(monitor.ServiceName))
                    return sc.Status == ServiceControllerStatus.Running;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the certificate that ProtectorNet presents on https://localhost:HostPort.
        /// </summary>
        private void ShowCurrentCertificate()
        {
            try
            {
                using (var client = new TcpClient("localhost", SystemSettingsDataSource.Current.WebServerPort))
                // The certificate is only read for display here, so it is accepted whatever its
                // trust.
                using (var ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => true))
                {
                    ssl.AuthenticateAsClient(Environment.MachineName);
                    current = new X509Certificate2(ssl.RemoteCertificate);
                }

                txtSubject.Text = current.Subject;
                txtIssuer.Text = current.Issuer;
                txtExpiry.Text = current.NotAfter.ToString();
                txtAlgorithm.Text = current.SignatureAlgorithm.FriendlyName;
            }
            catch (Exception x)
            {
                log.ErrorFormat("Unable to read the current certificate: {0}", x.Message);
            }
        }

        /// <summary>
        /// Adds the certificate (with its key) to the machine's Personal store and binds it to both
        /// servers' ports in place of the one they had.
        /// </summary>
        private void Install(X509Certificate2 certificate)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();

            var settings = SystemSettingsDataSource.Current;
            foreach (int port in new[] { settings.WebServerPort, settings.SysManagerPort })
            {
                Netsh(string.Format("http delete sslcert ipport=0.0.0.0:{0}", port));
                Netsh(string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}}", port, certificate.Thumbprint, typeof(App).GUID));
            }

            ShowCurrentCertificate();
        }

        private static void Netsh(string arguments)
        {
            var start = new ProcessStartInfo("netsh.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                log.InfoFormat("netsh {0} exited with {1}", arguments, process.ExitCode);
            }
        }

        private void ShowError(Exception x)
        {
            log.Error(x.Message, x);
            MessageBox.Show(this, x.Message, SysMonitor.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "PFX (*.pfx;*.p12)|*.pfx;*.p12" };
            if (dialog.ShowDialog(this) == true)
                txtPfxPath.Text = dialog.FileName;
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Install(new X509Certificate2(txtPfxPath.Text, pwdPfx.Password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
            }
            catch (Exception x)
            {
                ShowError(x);
            }
        }

        private void Regen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest(txtSubjectName.Text, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using (X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5)))
                    {
                        // A created certificate's key is not persisted; going through PFX keeps it in
                        // the machine key set.
                        Install(new X509Certificate2(created.Export(X509ContentType.Pfx), (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
                    }
                }
            }
            catch (Exception x)
            {
                ShowError(x);
            }
        }

        private void Store_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The last element of the chain is the root CA (a self-signed certificate is its
                // own root).
                using (var chain = new X509Chain())
                {
                    chain.Build(current);
                    X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;

                    var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(root);
                    store.Close();
                }
            }
            catch (Exception x)
            {
                ShowError(x);
            }
        }
    }
}
