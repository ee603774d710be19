using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.System;
using System.IO;
using Valnebex.Web.Silverlight.Core.Log;

namespace Valnebex.Web.Silverlight.Core.Actions
{
	public class LoadDebuggingFileAction : TriggerAction<HyperlinkButton>
	{
		protected override void Invoke(object parameter)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "VNLog files (*.VNLog)|*.VNLog";

			if (dlg.ShowDialog() == true)
			{
				try
				{
					Stream fileStream = dlg.OpenFile();
					LogService.SetStreamForLogs(fileStream);
				}
				catch
				{
				}
			}
		}
	}
}
