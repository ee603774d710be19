/*
 * Runs a tray window that watches three Windows services (a web server, a system manager and the
 * SQL Server instance) and shows balloon tips when one stops or starts. The constructor applies
 * the saved language, builds the monitors, derives the SQL service name from the saved connection
 * string, subscribes the status handlers, binds each monitor to a status display and then starts
 * the monitors. Each handler skips its monitor's first report and reacts only to later changes.
 * Menu handlers open pages, documentation and the config file. The SSL certificate window needs
 * administrator rights, so the app relaunches itself elevated with /SSL, and the new instance
 * opens that window at startup.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using ProtectorSystemMonitor.Resources;
using WPFLocalizeExtension.Engine;

namespace ProtectorSystemMonitor {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        #region Private Variables

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// Holds the open certificate window, or null when none is open; its Closing handler resets
        /// it, so a repeated click reuses one window instead of stacking copies.
        /// </summary>
        private SSLCertificateManager certManager;
        private SystemSettingsViewModel settings;

        /// <summary>
        /// True until the matching monitor raises its first StatusChanged; that first report only
        /// clears the flag and shows no balloon tip. The flags are cleared through the dispatcher,
        /// on the UI thread.
        /// </summary>
        private bool isFirstCommStatus = true;
        private bool isFirstWebStatus = true;
        public bool isFirstSysMgrStatus = true;
        private bool isFirstSQLStatus = true;
        #endregion Private Variables

        #region Public Variables

        /// <summary>
        /// Static, so other code can reach the monitors without a window instance; the constructor
        /// assigns them.
        /// </summary>
        public static SystemServiceMonitor WebMonitor;
        public static SystemServiceMonitor SqlMonitor;
        public static SystemServiceMonitor ManagerMonitor;

        #endregion
        /// <summary>
        /// MainWindow Constructor
        /// </summary>
        public MainWindow() {
            // The culture is set before InitializeComponent, so the window's localized text is
            // built in the saved language from the start.
            CultureInfo culture = new CultureInfo(SystemSettingsDataSource.Language);
            LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
            LocalizeDictionary.Instance.Culture = culture;

            WebMonitor = new SystemServiceMonitor("VAXWebServer", SysMonitor.WebServer, 5000);
            ManagerMonitor = new SystemServiceMonitor("ValnebexSysManager", SysMonitor.SysManager, 5000);

            InitializeComponent();
            settings = SystemSettingsDataSource.Load();

            // The instance name is whatever follows the first backslash in the first segment. For
            // example, "Data Source=HOST\SQLEXPRESS;Initial Catalog=X" gives "SQLEXPRESS" and the
            // service "MSSQL$SQLEXPRESS". If the first segment is not Data Source, or it has no
            // backslash, "VAX" is kept.
            string[] appendedStrings = settings.ConnectionString.Split(';');
            string instanceName = "VAX";
            if(appendedStrings[0].Contains("Data Source=") && appendedStrings[0].Contains(@"\")) {
                instanceName = appendedStrings[0].Substring(appendedStrings[0].IndexOf(@"\") + 1);
            }

            SqlMonitor = new SystemServiceMonitor("MSSQL$" + instanceName, instanceName, 5000);

            // Handlers are attached before Start, so the first report reaches them and clears the
            // first-status flags.
            SqlMonitor.StatusChanged += SqlMonitor_StatusChanged;
            ManagerMonitor.StatusChanged += ManagerMonitor_StatusChanged;
            WebMonitor.StatusChanged += WebMonitor_StatusChanged;

            WebServiceStatusDisplay.DataContext = new ServiceStatusViewModel(WebMonitor);
            ManagerServiceStatusDisplay.DataContext = new ServiceStatusViewModel(ManagerMonitor);
            SqlServiceStatusDisplay.DataContext = new ServiceStatusViewModel(SqlMonitor);

            lblVersion.Content = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            WebMonitor.Start();
            ManagerMonitor.Start();
            SqlMonitor.Start();

            // EscalatePrivileges passes /SSL when it relaunches, so the elevated instance opens
            // the certificate window at once. A null event argument is fine because SSLMenu_Click
            // never reads it.
            if(Environment.GetCommandLineArgs().Contains("/SSL"))
                SSLMenu_Click(this, null);
        }

        /// <summary>
        /// Event Handler for WebMonitor.StatusChanged
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">An object that contains the event data</param>
        private void WebMonitor_StatusChanged(object sender, StatusChangedEventArgs e) {
            //We don't want to show the first communication status, so set the bool to false
            if(!isFirstWebStatus) {
                // The event may arrive off the UI thread, so the tip is queued on the dispatcher.
                // Statuses other than Stopped or Running show nothing.
                if(e.NewStatus == ServiceControllerStatus.Stopped)
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MainPopup.ShowBalloonTip(SysMonitor.WebServerStoppedTitle, SysMonitor.WebServerStoppedMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    }));
                else if(e.NewStatus == ServiceControllerStatus.Running)
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MainPopup.ShowBalloonTip(SysMonitor.WebServerStartedTitle, SysMonitor.WebServerStartedMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                    }));
            }
            else {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    isFirstWebStatus = false;
                }));
            }
        }

        /// <summary>
        /// Same pattern as the web handler, but for the SQL Server service and its own first-status
        /// flag.
        /// </summary>
        private void SqlMonitor_StatusChanged(object sender, StatusChangedEventArgs e) {
            //We don't want to show the first communication status, so set the bool to false
            if(!isFirstSQLStatus) {
                if(e.NewStatus == ServiceControllerStatus.Stopped)
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MainPopup.ShowBalloonTip(SysMonitor.SQLStoppedTitle, SysMonitor.SQLStoppedMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    }));
                else if(e.NewStatus == ServiceControllerStatus.Running)
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MainPopup.ShowBalloonTip(SysMonitor.SQLStartedTitle, SysMonitor.SQLStartedMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                    }));
            }
            else {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    isFirstSQLStatus = false;
                }));
            }
        }
        /// <summary>
        /// Same pattern again, for the system manager service and isFirstSysMgrStatus.
        /// </summary>
        private void ManagerMonitor_StatusChanged(object sender, StatusChangedEventArgs e) {
            //We don't want to show the first communication status, so set the bool to false
            if(!isFirstSysMgrStatus) {
                if(e.NewStatus == ServiceControllerStatus.Stopped)
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MainPopup.ShowBalloonTip(SysMonitor.SysManagerStoppedTitle, SysMonitor.SysManagerStoppedMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    }));
                else if(e.NewStatus == ServiceControllerStatus.Running)
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        MainPopup.ShowBalloonTip(SysMonitor.SysManagerStartedTitle, SysMonitor.SysManagerStartedMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                    }));
            }
            else {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    isFirstSysMgrStatus = false;
                }));
            }
        }

        /// <summary>
        /// On Window Closing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            WebMonitor.Stop();
            // Disposes the tray icon before the base closing logic runs.
            MainPopup.Dispose();
            base.OnClosing(e);
        }

        private void ExitMenuButton_Click(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }

        private void WebServerButton_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(settings.WebPath);
        }

        private void SystemManager_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(string.Format("https://{0}:{1}", Environment.MachineName, settings.SysManagerPort));
        }

        private void ProtectorNet_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(string.Format("https://{0}:{1}", Environment.MachineName, settings.WebServerPort));
        }
        
        private void LaunchSite_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start("http://www.valnebex-security.com");
        }

        private void LaunchDocs_Click(object sender, RoutedEventArgs e) {
            // The documentation is expected beside the web server files; if the PDF is absent, the
            // click does nothing.
            var docPath = System.IO.Path.Combine(settings.WebPath, "SystemDocumentation.pdf");

            if(System.IO.File.Exists(docPath))
                System.Diagnostics.Process.Start(docPath);
        }

        /// <summary>
        /// Opens the config in Notepad through the "runas" verb, which asks for elevation. If
        /// Notepad or the config file is missing, it returns silently. Errors, including a declined
        /// elevation prompt, are logged and not shown to the user.
        /// </summary>
        private void ConfigButton_Click(object sender, RoutedEventArgs e) {
            try {
                const string notepad = @"C:\Windows\system32\notepad.exe";
                var configPath = System.IO.Path.Combine(settings.WebPath, "ProtectorNet.exe.config");

                if(!System.IO.File.Exists(notepad) || !System.IO.File.Exists(configPath))
                    return;

                var start = new System.Diagnostics.ProcessStartInfo(notepad) {
                    UseShellExecute = true,
                    Arguments = configPath,
                    Verb = "runas"
                };

                System.Diagnostics.Process.Start(start);
            }
            catch(Exception ex) {
                log.ErrorFormat("Failed to open ProtectorNet.exe.config in elevated Notepad: {0}", ex.Message);
            }
        }

        private void SSLMenu_Click(object sender, RoutedEventArgs e) {
            // When not elevated, EscalatePrivileges relaunches the app and exits this process. If
            // the relaunch fails it returns, and the second privilege check below keeps the window
            // from opening without admin rights.
            if(!HaveEscalatedPrivileges()) {
                EscalatePrivileges();
            }

            if(certManager == null && HaveEscalatedPrivileges()) {
                certManager = new SSLCertificateManager();
                certManager.Closing += (send, args) => { certManager = null; };
                certManager.Show();
            }
        }

        /// <summary>
        /// Tests whether the current Windows token is in the Administrators role; under UAC an
        /// unelevated session reports false.
        /// </summary>
        private bool HaveEscalatedPrivileges() {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts a new copy of the entry assembly, elevated, in the same working directory and
        /// with /SSL. This process exits with code 1 only after the start succeeds, so a declined
        /// prompt is logged and the current instance keeps running.
        /// </summary>
        private void EscalatePrivileges() {
            var info = new System.Diagnostics.ProcessStartInfo();

            info.UseShellExecute = true;
            info.WorkingDirectory = Environment.CurrentDirectory;
            info.FileName = System.Reflection.Assembly.GetEntryAssembly().Location;
            info.Verb = "runas";
            info.Arguments = "/SSL";

            try {
                System.Diagnostics.Process.Start(info);
            }
            catch(Exception ex) {
                log.ErrorFormat("Failed to restart System Monitor as admin: {0}", ex.Message);
                return;
            }

            Environment.Exit(1);
        }

        private void MainPopup_TrayContextMenuOpen(object sender, RoutedEventArgs e) {
            // Compares culture names, such as "de-DE", so a language changed in the saved settings
            // since startup takes effect the next time the tray menu opens, without a restart.
            if(LocalizeDictionary.Instance.Culture.Name != SystemSettingsDataSource.Language) {
                CultureInfo culture = new CultureInfo(SystemSettingsDataSource.Language);
                LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
                LocalizeDictionary.Instance.Culture = culture;
            }
        }
    }
}
