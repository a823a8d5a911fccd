#region Using directives.

using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region WatcherRemotingClientInterface

	// A callback interface for server to call the client for notification
	[ComVisible(false)]
	public interface WatcherRemotingClientInterface
	{
		/// <summary>
		/// Called by the server on each state change; the state is a flag set and can combine bits.
		/// </summary>
		void InformWatcherWorkingState(WatcherWorkingState state);
		void Refresh();
		void AttributesChanged();
	}


	#endregion	
}
