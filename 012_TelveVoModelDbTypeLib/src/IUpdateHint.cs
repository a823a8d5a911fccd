/*
 * Declares a COM-visible callback for reporting changed local file paths; WatcherRemotingInterface
 * declares the same NotifyFilesChanged signature.
 */
#region Using directives.

using System;
using System.Runtime.InteropServices;
using TelveVo.ModelDb.TypeLib;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region IUpdateHint

	[ComVisible(true)]	
	[Guid("C4A26748-5606-4dc2-B8F3-F057735052EF")]		
	public interface IUpdateHint
	{
		void NotifyFilesChanged(string[] localPaths);
	}

	#endregion
}
