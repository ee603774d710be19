/*
 * Configures log4net from the application configuration, then ends the app with exit code 1 if
 * another process with the same name is already running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace ProtectorSystemMonitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            

            // Passing /SSL on the command line lets a second instance start anyway.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1 
                && !Environment.GetCommandLineArgs().Contains("/SSL"))
            {
                Shutdown(1);
                return;
            }

            base.OnStartup(e);
        }
    }
}
