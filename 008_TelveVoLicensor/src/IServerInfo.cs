/*
 * Read-only details of a license server: its host name, IP address, server product and version.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("86BBA277-62AB-44df-BAB2-51275E11B579")]
	public interface IServerInfo
	{
		string HostName { get; }
		string IpAddress { get; }
		string ServerProduct { get; }
		string ServerVersion { get; }
	}
}
