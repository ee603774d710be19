/*
 * Copies the maintain-aspect-ratio cookie into the shared VideoSettings when the cookie holds a
 * boolean.
 */
using System;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Data;
using Valnebex.Web.Silverlight.Core.DomainModel.Video;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Localization;
using Valnebex.Web.Silverlight.Core.Services;
using Valnebex.Web.Silverlight.Core.Streams;
using V = Valnebex.Web.Silverlight.Core.DomainModel.Video;

namespace Valnebex.Web.Silverlight.Core.Actions
{
	/// <summary>
	/// Action that loads the video settings found in cookies info stored.
	/// </summary>
	public class LoadVideoSettingsAction : TriggerAction<Panel>
	{
		protected override void Invoke(object parameter)
		{
			// The initial true only serves as the out target for TryParse: the setting changes
			// only when the cookie exists and parses. So "true" or "False" is applied, while an
			// empty cookie or "1" leaves the current value.
			bool maintainAspectRatio = true;

			string maintainAspectRatioCookie = CookiesManager.GetCookie(VideoSettings.MaintainAspectRatioCookieName);
			if (!string.IsNullOrEmpty(maintainAspectRatioCookie) && bool.TryParse(maintainAspectRatioCookie, out maintainAspectRatio))
			{
				VideoSettings.Intance.MaintainAspectRatio = maintainAspectRatio;
			}
		}
	}
}
