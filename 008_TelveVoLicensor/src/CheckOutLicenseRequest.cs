/*
 * Checks a commuter license out from the license server for the requested duration, then clears
 * the LicenseInfo's cached clients so the next read fetches them again.
 */
using System.Net.Sockets;

namespace TelveVo.Licensor
{
	internal class CheckOutLicenseRequest : Request
	{
		private LicenseInfo licenseInfo;
		private int requestedDuration;

		public CheckOutLicenseRequest(LicenseInfo licenseInfo, int requestedDuration)
			: base()
		{
			this.licenseInfo = licenseInfo;
			this.requestedDuration = requestedDuration;
		}

		protected override void DoRequest()
		{
			RequestHandler.TryUseNetworkLicenseStore();
			ProcessError(Module1.VLScheckOut(licenseInfo.FeatureName, licenseInfo.FeatureVersion, requestedDuration));
			licenseInfo.resetClientInfo();
		}
	}
}
