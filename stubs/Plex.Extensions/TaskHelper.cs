// Stands in for Plex.Extensions' TaskHelper (library not served): only the member the callers use.
using System.Threading.Tasks;

namespace Plex.Extensions
{
	public static class TaskHelper
	{
		/// <summary>
		/// A task that has already run to completion.
		/// </summary>
		public static Task CompletedTask()
		{
			return Task.FromResult(true);
		}
	}
}
