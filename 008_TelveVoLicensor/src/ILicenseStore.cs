/*
 * COM-visible entry to installed licenses: queries by feature, by product key or for all, each
 * limited by LicenseLocations, plus feature counts, license server details and status, and the
 * network server setting.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("265FC8DF-1DEB-4ae8-803B-6C0C9BB85945")]
	public interface ILicenseStore
	{
		ILicenseInfo[] GetLicensesForFeature(LicenseLocations locations, string featureName, string featureVersion);
		ILicenseInfo[] GetLicensesForProductKey(LicenseLocations locations, string keyString);
		ILicenseInfo[] GetAllLicenses(LicenseLocations locations);
		NetworkServerStatus ServerStatus { get;}
		IServerInfo GetServerInfo();
		IFeatureInfo GetInfoForFeature(LicenseLocations locations, string featureName, string featureVersion);
		IFeatureInfo[] GetInfoForAllFeatures(LicenseLocations locations);
		void SetNetworkServer([MarshalAsAttribute(UnmanagedType.U1)] bool useNetworkServer, string serverHost, int serverPort);
		bool UseNetworkServer { [return: MarshalAsAttribute(UnmanagedType.U1)] get; }
		string NetworkServerHost { get; }
		int NetworkServerPort { get; }
		/// <summary>
		/// Adding and revoking licenses is hidden from COM and open only to .NET callers.
		/// </summary>
		[ComVisible(false)]
		void AddLicense(string license);
		[ComVisible(false)]
		string RevokeByFeature(string featureName, string featureVersion, int count, string revocationPassword);
	}
}
