/*
 * Runs a login from the login screen. It acts only when the current master view model is a
 * LoginViewModel with no attempt in progress. It stores or deletes the remembered-credential
 * cookies, marks the attempt as running, subscribes to the static LoginService events and starts
 * the login. Whichever handler fires unsubscribes both, clears the running flag, and then either
 * installs a MainViewModel for the new session or sets a localized error. The TryingLoggin flag
 * keeps a second click from subscribing the handlers twice.
 */
using System.Windows.Controls;

using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services.Login;

namespace Valnebex.Web.Silverlight.Core.Actions
{
    public sealed class DoLoginAction : TriggerAction<Control>
    {
        #region Protected Methods
        protected override void Invoke(object parameter)
        {
            // if there is LoginViewModel do nothing otherwise
            if (ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel is LoginViewModel)
            {
                LoginViewModel vm = (LoginViewModel)ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

                // check if is trying to login
                if (!vm.TryingLoggin)
                {
                    // Set or Delete cookies
                    if (vm.RememberCredentials)
                    {
                        CookiesManager.SetCookie(LoginViewModel.UserNameCookieName, vm.User);
                        CookiesManager.SetCookie(LoginViewModel.PasswordCookieName, vm.Password);
                        // bool.ToString stores "True" or "False".
                        CookiesManager.SetCookie(LoginViewModel.AutoLoginCookieName, vm.LoginAutomatically.ToString());
                    }
                    else
                    {
                        CookiesManager.DeleteCookie(LoginViewModel.UserNameCookieName);
                        CookiesManager.DeleteCookie(LoginViewModel.PasswordCookieName);
                        CookiesManager.DeleteCookie(LoginViewModel.AutoLoginCookieName);
                    }

                    // This clears any earlier failure so the screen does not show it while the new
                    // attempt runs.
                    vm.IsLoginFailed = false;

                    // Ask for login
                    vm.TryingLoggin = true;

                    // The handlers are subscribed before TryLogin, so a result raised during the
                    // call is not missed.
                    LoginService.LoginSucceed += LoginService_LoginSucceed;
                    LoginService.LoginFailed += LoginService_LoginFailed;

                    LoginService.TryLogin(vm.User, vm.Password);
                }
            }
        }

        private void LoginService_LoginSucceed(object sender, LoginSucceedEventArgs e)
        {
            // This assumes the login screen is still the current master view model; the cast
            // throws if it has been replaced.
            LoginViewModel vm = (LoginViewModel)ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // Unsubscribe
            LoginService.LoginSucceed -= LoginService_LoginSucceed;
            LoginService.LoginFailed -= LoginService_LoginFailed;

            vm.TryingLoggin = false;
            vm.IsLoginFailed = false;
            // Replacing the master view model leaves the login screen. The session id from the
            // event and the typed user name go into the new MainViewModel.
            ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel = new MainViewModel(e.SessionValnebexId) { LoggedInUserName = vm.User };
        }

        private void LoginService_LoginFailed(object sender, LoginFailedEventArgs e)
        {
            LoginViewModel vm = (LoginViewModel)ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;

            // Unsubscribe
            LoginService.LoginSucceed -= LoginService_LoginSucceed;
            LoginService.LoginFailed -= LoginService_LoginFailed;

            // The service's error code is turned into display text by the localization manager.
            vm.LoginError = LocalizationManager.Instance.LoadErrorString(e.ErrorCode);
            vm.TryingLoggin = false;
            vm.IsLoginFailed = true;
        }
        #endregion
    }
}
