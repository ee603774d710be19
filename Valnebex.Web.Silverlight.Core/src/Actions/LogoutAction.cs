/*
 * Starts a logout with a progress entry on the current MasterViewModel. When LogoutService reports
 * completion, it tears down the event, stream and acknowledgement managers and then posts a fresh
 * LoginViewModel to the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Events;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Services.Ack;
using Valnebex.Web.Silverlight.Core.Services.Logout;
using Valnebex.Web.Silverlight.Core.Streams;

namespace Valnebex.Web.Silverlight.Core.Actions
{
	/// <summary>
	/// Action that triggers a logout service call.
	/// </summary>
	public class LogoutAction : TriggerAction<FrameworkElement>
	{
		protected override void Invoke(object parameter)
		{
			// Attached before TryLogout and removed inside the handler, so the handler detaches
			// itself after its first call.
			LogoutService.LogoutCompleted += new EventHandler<LogoutCompletedEventArgs>(OnLogoutCompleted);

			MasterViewModel mainModel = Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel;
			if (mainModel != null)
			{
				mainModel.AddOperation(this, Localization.LocalizationManager.Instance.LoadString("LoggingOut"));
			}

			LogoutService.TryLogout();
		}

		void OnLogoutCompleted(object sender, LogoutCompletedEventArgs e)
		{
			LogoutService.LogoutCompleted -= new EventHandler<LogoutCompletedEventArgs>(OnLogoutCompleted);

			// The managers are destroyed before the login model replaces the current master view
			// model.
			EventsManager.Destroy();
			StreamsManager.Destroy();
            StreamsAckManagementService.Destroy();

			Execute.Instance.PostToUiThread((param) =>
			{
				// Setting WasAlreadyLoggedIn to true keeps LoadLoginCredentialsAction from logging
				// in automatically on this new login model.
				Data.ApplicationDataManager.Instance.ApplicationModel.CurrentMasterViewModel = new AppModel.LoginViewModel { WasAlreadyLoggedIn = true };
			}, null);
		}
	}
}
