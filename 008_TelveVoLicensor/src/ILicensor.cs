/*
 * Top-level COM interface: requests a license for a feature with a challenge and a response,
 * reloads configuration, exposes the license store, and registers ILicensorClient callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using TelveVo.Licensor.Utility;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("EF20644C-BD2D-450f-AD95-E4A73B6BFC5A")]
	public interface ILicensor
	{
		ILicense RequestLicense(string featureName, string featureVersion, string challenge, ref string response);
		void ReadConfigurationSettings();
		ILicenseStore LicenseStore { get;}
		[return: MarshalAs(UnmanagedType.U1)]
		bool AddClient(ILicensorClient client);
		[return: MarshalAs(UnmanagedType.U1)]
		bool RemoveClient(ILicensorClient client);
	}
}
