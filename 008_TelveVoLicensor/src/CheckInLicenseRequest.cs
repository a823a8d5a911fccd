using System.Net.Sockets;

namespace TelveVo.Licensor
{
	/// <summary>
	/// Holds the commuter licence to return to the server.
	/// </summary>
	internal class CheckInLicenseRequest : Request
	{
		private LicenseInfo licenseInfo;

		public CheckInLicenseRequest(LicenseInfo licenseInfo)
			: base()
		{
			this.licenseInfo = licenseInfo;
		}

		/// <summary>
		/// Returns the checked-out commuter code to the license server.
		/// </summary>
		protected override void DoRequest()
		{
			RequestHandler.TryUseNetworkLicenseStore();
			ProcessError(Module1.VLScheckIn(licenseInfo.FeatureName, licenseInfo.FeatureVersion));
			licenseInfo.resetClientInfo();
		}
	}
}
