/*
 * Lets the user choose a .VNLog file in a save dialog and hands the opened stream to LogService as
 * the destination for log output.
 */
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Interactivity;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using System.IO;

namespace Valnebex.Web.Silverlight.Core.Actions
{
	public class LoadDebuggingFileAction : TriggerAction<HyperlinkButton>
	{
		protected override void Invoke(object parameter)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "VNLog files (*.VNLog)|*.VNLog";

			// ShowDialog returns a nullable bool; only true, meaning a file was chosen, continues.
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
