/*
 * Declares bit flags for watcher activity; Idle is zero, so ProcessingFiles combined with
 * SynchronizingRemoteDb gives 3.
 */
#region Using directives.

using System;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region WatcherWorkingState

	[ComVisible(false)]
	[Flags]
	public enum WatcherWorkingState : uint
	{
		Idle = 0,
		ProcessingFiles = 1,
		SynchronizingRemoteDb = 2		
	}

	#endregion
}
