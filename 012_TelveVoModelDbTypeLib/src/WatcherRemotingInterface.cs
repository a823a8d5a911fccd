/*
 * Declares the remote contract for the watcher server. Clients register for callbacks, either
 * typed or as a MarshalByRefObject with an object URI. They can report path or file changes,
 * request scans or remote db synchronization, poll WatcherWorkingState, and start or stop the
 * watcher.
 */
#region Using directives.

using System;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region WatcherRemotingInterface

	
	[ComVisible(false)]
	public interface WatcherRemotingInterface 
	{	
		void AddWatcherClient(WatcherRemotingClientInterface client, string clientObjectUri);
		void AddWatcherClient2(MarshalByRefObject client, string clientObjectUri);
		void PathConfigurationChanged();

		bool ScanFileSystem(bool asynchronous, bool logTouchedAsErrors);
		void NotifyFilesChanged(string[] localPaths);
		WatcherWorkingState RequestWorkingState();
		bool SynchronizeRemoteDb(int pathId);
		bool Stop();
		bool Start();		
	}

	#endregion

}
