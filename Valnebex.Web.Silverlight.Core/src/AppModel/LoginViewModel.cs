/*
 * Bindable state for the login view: the entered credentials, progress and failure flags, the
 * error text, and the remember and automatic login choices. Each setter stores the value and
 * raises PropertyChanged with the property's name. There is no equality check, so every assignment
 * notifies bindings.
 */
using System.Windows.Browser;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.Presentation;

namespace Valnebex.Web.Silverlight.Core.AppModel
{
    [DataTemplate("LoginViewTemplate")]
    public class LoginViewModel : MasterViewModel
    {
        /// <summary>
        /// Public cookie name constants for other code to use; this class itself never reads them.
        /// </summary>
        public static readonly string UserNameCookieName = "Valnebex.Web.Silverlight.UserName";
        public static readonly string PasswordCookieName = "Valnebex.Web.Silverlight.Password";
        public static readonly string AutoLoginCookieName = "Valnebex.Web.Silverlight.AutoLogin";

        /// <summary>
        /// Text fields start as empty strings rather than null, so bound text boxes and LoginError
        /// show nothing before the first assignment.
        /// </summary>
        private string _user = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// All flags start false, so a new model shows no progress and no failure, with neither
        /// remember nor automatic login selected.
        /// </summary>
        private bool _tryingLoggin = false;
        private bool _isLoginFailed = false;
        private string _loginError = string.Empty;
        private bool _rememberCredentials = false;
        private bool _loginAutomatically = false;
        private bool _wasAlreadyLoggedIn = false;

        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool TryingLoggin
        {
            get
            {
                return _tryingLoggin;
            }
            set
            {
                _tryingLoggin = value;
                OnPropertyChanged("TryingLoggin");
            }
        }

        public bool IsLoginFailed
        {
            get
            {
                return _isLoginFailed;
            }
            set
            {
                _isLoginFailed = value;
                OnPropertyChanged("IsLoginFailed");
            }
        }

        public string LoginError
        {
            get
            {
                return _loginError;
            }
            set
            {
                // LoginError is independent of IsLoginFailed; setting one does not change the
                // other.
                _loginError = value;
                OnPropertyChanged("LoginError");
            }
        }

        public bool RememberCredentials
        {
            get
            {
                return _rememberCredentials;
            }
            set
            {
                _rememberCredentials = value;
                OnPropertyChanged("RememberCredentials");
            }
        }

        public bool LoginAutomatically
        {
            get
            {
                return _loginAutomatically;
            }
            set
            {
                _loginAutomatically = value;
                OnPropertyChanged("LoginAutomatically");
            }
        }

        public bool WasAlreadyLoggedIn
        {
            get
            {
                return _wasAlreadyLoggedIn;
            }
            set
            {
                _wasAlreadyLoggedIn = value;
                OnPropertyChanged("WasAlreadyLoggedIn");
            }
        }
    }
}
