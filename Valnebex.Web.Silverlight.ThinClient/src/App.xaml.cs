/*
 * Sets up the Silverlight application. The constructor hooks startup, exit and unhandled-exception
 * handlers, then hands the base URL to SourceHost. Startup builds MainPage from the host's init
 * parameters. Outside a debugger, unhandled exceptions are marked handled and later rethrown as a
 * JavaScript error in the hosting page.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using Valnebex.Web.Silverlight.Core.Services;

namespace Valnebex.Web.Silverlight.ThinClient
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(this.Application_UnhandledException);

            InitializeComponent();

            SourceHost.BasicUrl = BasicUrl;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage(e.InitParams);
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!Debugger.IsAttached)
            {
                e.Handled = true;
                // Reporting is queued on the dispatcher, so it runs after this handler returns.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Escaping backslashes, swapping double quotes for single quotes and turning every
                // line-break form into \n keeps the text inside one JavaScript string literal. For
                // example, a"b followed by CRLF becomes a'b\n.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                // Any failure from Eval is swallowed, because no handler remains to catch it.
                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }


        public static string BasicUrl
        {
            get
            {
                if (Application.Current.Host.Source.AbsoluteUri.Contains("ClientBin/VNWeb.Control.xap"))
                {
                    int index = Application.Current.Host.Source.AbsoluteUri.IndexOf("ClientBin/VNWeb.Control.xap");
                    return Application.Current.Host.Source.AbsoluteUri.Remove(index);
                }
                return Application.Current.Host.Source.AbsoluteUri;
            }
        }
    }
}
