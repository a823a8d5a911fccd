/*
 * Flags choosing where to look for licenses; All is LocalStore and LicenseServer combined.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("BD14AB6E-AE29-4958-8AC1-A6F920EF425A")]
	[Flags]
	public enum LicenseLocations
	{
		None = 0,
		LocalStore = 1,
		LicenseServer = 2,
		All = 3
	}
}
