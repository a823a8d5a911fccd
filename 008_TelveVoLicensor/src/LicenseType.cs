/*
 * How a license is held: standalone, network, commuter license on a server, or a commuter code,
 * local or remote.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("B4F574A5-E837-4d97-8C27-8DE8A39FC979")]
	public enum LicenseType
	{
		StandaloneLicense = 0,
		NetworkLicense = 1,
		CommuterLicense = 2,
		CommuterCode = 3,
		RemoteCommuterCode = 4
	}
}
