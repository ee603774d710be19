/*
 * Fills the login form from stored user name, password and auto-login cookies. If auto-login is on
 * and the model reports no earlier login, it starts a login through LoginService's static events.
 * On success the current master view model becomes a MainViewModel for the returned session id. On
 * failure a localized error is shown on the login model. Both handlers detach both events, so each
 * attempt listens for a single outcome.
 */
using System;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Services.Login;
using Valnebex.Web.Silverlight.Core.Localization;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    /// <summary>
    /// Action that loads the login credentials found in cookies info stored.
    /// Also, if user is setup to do automatic login with the same credentials, it will do that.
    /// </summary>
    public class LoadLoginCredentialsAction : TriggerAction<Panel>
    {
        protected override void Invoke(object parameter)
        {
            bool autoLogin = false;
            LoginViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel as LoginViewModel;

            string userCookie = CookiesManager.GetCookie(AppModel.LoginViewModel.UserNameCookieName);
            string passwordCookie = CookiesManager.GetCookie(AppModel.LoginViewModel.PasswordCookieName);
            string autologinCookie = CookiesManager.GetCookie(AppModel.LoginViewModel.AutoLoginCookieName);

            // Either cookie being non-empty is enough, so a stored user name alone still fills the
            // form.
            if (!string.IsNullOrEmpty(userCookie) || !string.IsNullOrEmpty(passwordCookie))
            {
                mainModel.User = userCookie;
                mainModel.Password = passwordCookie;
                // Credentials found in cookies count as remembered, so this option is switched on.
                mainModel.RememberCredentials = true;
                // TryParse yields false when the cookie is missing or not a boolean, so auto-login
                // stays off.
                bool.TryParse(autologinCookie, out autoLogin);
                mainModel.LoginAutomatically = autoLogin;

                if (mainModel.LoginAutomatically && !mainModel.WasAlreadyLoggedIn)
                {
                    // Clears any earlier failure and marks the login as in progress; both handlers
                    // reset TryingLoggin.
                    mainModel.IsLoginFailed = false;
                    mainModel.TryingLoggin = true;

                    LoginService.LoginSucceed += new EventHandler<LoginSucceedEventArgs>(LoginService_LoginSucceed);
                    LoginService.LoginFailed += new EventHandler<LoginFailedEventArgs>(LoginService_LoginFailed);

                    LoginService.TryLogin(mainModel.User, mainModel.Password);
                }
            }
        }

        void LoginService_LoginSucceed(object sender, LoginSucceedEventArgs e)
        {
            LoginViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel as LoginViewModel;

            mainModel.TryingLoggin = false;
            mainModel.IsLoginFailed = false;

            // Handlers are detached before the view model is swapped.
            LoginService.LoginSucceed -= new EventHandler<LoginSucceedEventArgs>(LoginService_LoginSucceed);
            LoginService.LoginFailed -= new EventHandler<LoginFailedEventArgs>(LoginService_LoginFailed);

            // Replacing the master view model leaves the login view; the user name comes from the
            // login model read above.
            ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel = new AppModel.MainViewModel(e.SessionValnebexId) { LoggedInUserName = mainModel.User };
        }

        void LoginService_LoginFailed(object sender, LoginFailedEventArgs e)
        {
            LoginViewModel mainModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel as LoginViewModel;

            mainModel.TryingLoggin = false;
            mainModel.IsLoginFailed = true;
            // The message is looked up in the localized error strings by the failure's error code.
            mainModel.LoginError = LocalizationManager.Instance.LoadErrorString(e.ErrorCode);

            LoginService.LoginSucceed -= new EventHandler<LoginSucceedEventArgs>(LoginService_LoginSucceed);
            LoginService.LoginFailed -= new EventHandler<LoginFailedEventArgs>(LoginService_LoginFailed);
        }
    }
}
