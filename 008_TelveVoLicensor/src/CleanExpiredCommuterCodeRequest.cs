/*
 * Asks the local license store, not the server, to clean up the feature's expired commuter code;
 * the native status goes through ProcessError.
 */
using System.Net.Sockets;

namespace TelveVo.Licensor
{
	internal class CleanExpiredCommuterCodeRequest : Request
	{
		private LicenseInfo licenseInfo;

		public CleanExpiredCommuterCodeRequest(LicenseInfo licenseInfo)
			: base()
		{
			this.licenseInfo = licenseInfo;
		}

		protected override void DoRequest()
		{
			RequestHandler.TryUseInternalLicenseStore();
			ProcessError(Module1.VLScleanExpiredCommuterCode(licenseInfo.FeatureName, licenseInfo.FeatureVersion));
		}
	}
}
