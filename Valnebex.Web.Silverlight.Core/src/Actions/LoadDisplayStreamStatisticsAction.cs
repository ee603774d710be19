/*
 * Copies the display-stream-statistics cookie into the shared VideoSettings when the cookie holds
 * a boolean.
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
	/// Action that loads the display stream statistics info found in cookies info stored.
	/// </summary>
	public class LoadDisplayStreamStatisticsAction : TriggerAction<Panel>
	{
		protected override void Invoke(object parameter)
		{
			// The initial true only serves as the out target for TryParse: the setting is written
			// only when the cookie exists and parses. So "False" sets it to false, while a missing
			// cookie or "yes" leaves the current value.
			bool displayStreamStatistics = true;

			string displayStreamStatisticsCookie = CookiesManager.GetCookie(VideoSettings.DisplayStreamStatisticsCookieName);
			if (!string.IsNullOrEmpty(displayStreamStatisticsCookie) && bool.TryParse(displayStreamStatisticsCookie, out displayStreamStatistics))
			{
				VideoSettings.Intance.DisplayStreamStatistics = displayStreamStatistics;
			}
		}
	}
}
