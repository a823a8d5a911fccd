/*
 * Controls the file watcher: starting it synchronously or asynchronously, stopping it, checking
 * whether it runs and reporting its service names, all against the database assigned to Db.
 */
#region Using directives.

using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region WatcherInterface

	[ComVisible(false)]
	public interface WatcherInterface
	{
		void StartAsync();
		void StartSync();
		void Stop();
		string GetWatcherServiceName();
		string GetWatcherServiceDisplayName();
		string GetWatcherServiceDescription();
        void RegisterApplicationForRestart();

		FileUpdateInterface Db { get; set; }
		bool IsRunning();
	}

	#endregion
}
