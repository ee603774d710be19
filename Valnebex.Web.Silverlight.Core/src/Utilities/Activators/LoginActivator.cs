/*
 * Logs in with UserName and Password through LoginService and reports the outcome once. Activate
 * attaches the success and failure handlers before calling TryLogin. Whichever fires reaches
 * HandleLoginCompleted, which detaches both handlers, removes the pending operation, and then
 * either records an error or stores the session id.
 */
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services.Ack;
using Valnebex.Web.Silverlight.Core.Services.Login;
using System;

namespace Valnebex.Web.Silverlight.Core.Utilities.Activators
{
    public class LoginActivator : Activator
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        public override void Activate()
        {
            // The handlers are attached before TryLogin so that a reply raised during the call is
            // still handled.
            LoginService.LoginFailed += new EventHandler<LoginFailedEventArgs>(LoginService_LoginFailed);
            LoginService.LoginSucceed += new EventHandler<LoginSucceedEventArgs>(LoginService_LoginSucceed);
            AddOperation(LocalizationManager.Instance.LoadString("LoggingIn"));
            LoginService.TryLogin(UserName, Password);
        }

        private void LoginService_LoginSucceed(object sender, LoginSucceedEventArgs e)
        {
            HandleLoginCompleted(true, e);
        }

        private void LoginService_LoginFailed(object sender, LoginFailedEventArgs e)
        {
            HandleLoginCompleted(false, e);
        }

        private void HandleLoginCompleted(bool bResult, EventArgs e)
        {
            // Removing with new delegates works because delegates to the same method on the same
            // object compare equal.
            LoginService.LoginFailed -= new EventHandler<LoginFailedEventArgs>(LoginService_LoginFailed);
            LoginService.LoginSucceed -= new EventHandler<LoginSucceedEventArgs>(LoginService_LoginSucceed);
            RemoveOperation();

            if (!bResult)
            {
                AddError(LocalizationManager.Instance.LoadString("LoginFailed"));
            }
            else
            {
                var loginSucceedEventArgs = e as LoginSucceedEventArgs;
                // A missing success argument yields an empty session id. In that case the master
                // view model keeps its old id, but EventsManager is still initialized with the
                // empty value.
                string sessionValnebexId = loginSucceedEventArgs == null ? "" : loginSucceedEventArgs.SessionValnebexId;
                var masterVewModel = ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
                if (masterVewModel != null && !String.IsNullOrEmpty(sessionValnebexId))
                    masterVewModel.SessionValnebexId = sessionValnebexId;
                var streamsAckManagementService = StreamsAckManagementService.Instance;
                EventsManager.Instance.Initialize(sessionValnebexId);
            }

            RaiseActivated(bResult);
        }
    }
}
