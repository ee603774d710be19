using Valnebex.Web.Silverlight.Core.AppModel;

namespace Valnebex.Web.Silverlight.Core.Data
{
    /// <summary>
    /// Singleton class provide access to app data
    /// </summary>
    public class ApplicationDataManager
    {
        /// <summary>
        /// Created lazily on the first read of Instance.
        /// </summary>
        private static ApplicationDataManager s_instance;

        private ApplicationModel _applicationModel;
        /// <summary>
        /// Default constructor
        /// </summary>
        private ApplicationDataManager()
        {
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static ApplicationDataManager Instance
        {
            get
            {
                if ( s_instance == null )
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an instance.
                    lock ( typeof( ApplicationDataManager ) )
                    {
                        if ( s_instance == null )
                        {
                            s_instance = new ApplicationDataManager();
                            // Initialize runs once, inside the lock, for the instance that gets
                            // created.
                            s_instance.Initialize();
                        }
                    }
                }
                return s_instance;
            }
        }

        public ApplicationModel ApplicationModel
        {
            get 
            {
                return _applicationModel;
            }
        }

        /// <summary>
        /// Method use to initialize all app related data on app startup
        /// </summary>
        private void Initialize()
        {
            InitializeApplicationModel();
        }

        /// <summary>
        /// Method use to initialize appModel on app startup
        /// </summary>
        private void InitializeApplicationModel()
        {
            _applicationModel = new ApplicationModel();
            // The application starts on the login view. Any other starting view is set here.
            _applicationModel.CurrentMasterViewModel = new LoginViewModel();
        }

    }
}
