/*
 * Removes a feature's license, picked by name, version and license hash, from the license server;
 * the native status goes through ProcessError.
 */
using System.Net.Sockets;

namespace TelveVo.Licensor
{
	internal class RemoveLicenseRequest : Request
	{
		private string featureName;
		private string featureVersion;
		private string licenseHash;

		public RemoveLicenseRequest(string featureName, string featureVersion, string licenseHash)
			: base()
		{
			this.featureName = featureName;
			this.featureVersion = featureVersion;
			this.licenseHash = licenseHash;
		}

		protected override void DoRequest()
		{
			RequestHandler.TryUseNetworkLicenseStore();
			ProcessError(Module1.VLSremoveFeature(featureName, featureVersion, licenseHash));
		}
	}
}
