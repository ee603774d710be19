// Stands in for Silverlight's application model over WPF's Application: RootVisual, Host.Source,
// StartupEventArgs.InitParams, Application.UnhandledException with ApplicationUnhandledExceptionEventArgs,
// Deployment.Current, Dispatcher.BeginInvoke(Action) and DesignerProperties.IsInDesignTool.
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            this.ExceptionObject = ex;
            this.Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>The application's UnhandledException event: handlers see the exceptions the UI dispatcher did not handle.</summary>
    public sealed class ApplicationUnhandledExceptionEvent
    {
        private readonly Application _application;

        internal ApplicationUnhandledExceptionEvent(Application application)
        {
            _application = application;
        }

        public static ApplicationUnhandledExceptionEvent operator +(ApplicationUnhandledExceptionEvent e, EventHandler<ApplicationUnhandledExceptionEventArgs> handler)
        {
            e._application.DispatcherUnhandledException += Wrap(handler);
            return e;
        }

        public static ApplicationUnhandledExceptionEvent operator -(ApplicationUnhandledExceptionEvent e, EventHandler<ApplicationUnhandledExceptionEventArgs> handler)
        {
            e._application.DispatcherUnhandledException -= Wrap(handler);
            return e;
        }

        private static readonly Dictionary<EventHandler<ApplicationUnhandledExceptionEventArgs>, DispatcherUnhandledExceptionEventHandler> _wrappers =
            new Dictionary<EventHandler<ApplicationUnhandledExceptionEventArgs>, DispatcherUnhandledExceptionEventHandler>();

        private static DispatcherUnhandledExceptionEventHandler Wrap(EventHandler<ApplicationUnhandledExceptionEventArgs> handler)
        {
            lock (_wrappers)
            {
                DispatcherUnhandledExceptionEventHandler wrapper;
                if (!_wrappers.TryGetValue(handler, out wrapper))
                {
                    wrapper = (sender, e) =>
                    {
                        var args = new ApplicationUnhandledExceptionEventArgs(e.Exception, e.Handled);
                        handler(sender, args);
                        e.Handled = args.Handled;
                    };
                    _wrappers[handler] = wrapper;
                }
                return wrapper;
            }
        }
    }

    public sealed class SilverlightHost
    {
        /// <summary>Where the application was loaded from: the browser's address, else the entry assembly's file.</summary>
        public Uri Source
        {
            get
            {
                Uri source = BrowserInteropHelper.Source;
                if (source != null) return source;
                Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return new Uri(entry.Location);
            }
        }
    }

    public sealed class Deployment
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current { get { return _current; } }

        /// <summary>The UI dispatcher of the running application.</summary>
        public Dispatcher Dispatcher
        {
            // With no Application this gives the calling thread's dispatcher, which WPF creates if
            // the thread has none, not the UI thread's as Silverlight does.
            get { return Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher; }
        }
    }

    public static class SilverlightApplicationExtensions
    {
        private static readonly SilverlightHost _host = new SilverlightHost();

        extension(Application application)
        {
            /// <summary>The main UI: the content of the application's main window, which setting it shows.</summary>
            public UIElement RootVisual
            {
                get { return application.MainWindow != null ? application.MainWindow.Content as UIElement : null; }
                set
                {
                    if (application.MainWindow == null)
                        application.MainWindow = new Window();
                    application.MainWindow.Content = value;
                    application.MainWindow.Show();
                }
            }

            public SilverlightHost Host
            {
                get { return _host; }
            }

            /// <summary>
            /// Handlers are added and removed with += and -= (the operators of the returned object);
            /// the assignment those leave behind changes nothing.
            /// </summary>
            public ApplicationUnhandledExceptionEvent UnhandledException
            {
                get { return new ApplicationUnhandledExceptionEvent(application); }
                set { }
            }
        }

        extension(StartupEventArgs e)
        {
            /// <summary>The init parameters: "key=value" command-line arguments (each may hold several, joined by commas).</summary>
            public IDictionary<string, string> InitParams
            {
                get
                {
                    var initParams = new Dictionary<string, string>();
                    foreach (string arg in e.Args)
                    {
                        foreach (string pair in arg.Split(','))
                        {
                            int eq = pair.IndexOf('=');
                            if (eq > 0)
                                initParams[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                        }
                    }
                    return initParams;
                }
            }
        }

        extension(Dispatcher dispatcher)
        {
            public DispatcherOperation BeginInvoke(Action a)
            {
                return dispatcher.BeginInvoke(a, DispatcherPriority.Normal);
            }
        }
    }
}

namespace System.ComponentModel
{
    public static class DesignerPropertiesExtensions
    {
        extension(DesignerProperties)
        {
            public static bool IsInDesignTool
            {
                get { return DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()); }
            }
        }
    }
}
