/*
 * License server state: connected, set but not connected, or no server defined.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("B1633036-C4AE-4d3b-998F-E9DB902417E3")]
	public enum NetworkServerStatus
	{
		ServerConnected = 0,
		ServerNotConnected,
		ServerNotDefined
	}
}
