/*
 * Asks the license server to issue a commuter code for another machine, given by its lock code,
 * for a number of days; the caller reads the code from RemoteCommuterCode after execution.
 */
using System.Net.Sockets;

namespace TelveVo.Licensor
{
	internal class IssueRemoteCommuterCodeRequest : Request
	{
		private ILicenseInfo licenseInfo;
		private string targetMachineLockCode;
		private string remoteCommuterCode;
		private int checkOutTimeDays;

		public IssueRemoteCommuterCodeRequest(ILicenseInfo licenseInfo, string targetMachineLockCode, int checkOutTimeDays)
			: base()
		{
			this.licenseInfo = licenseInfo;
			this.targetMachineLockCode = targetMachineLockCode;
			this.checkOutTimeDays = checkOutTimeDays;
		}

		/// <summary>
		/// Null until the request has run and the native call has set it.
		/// </summary>
		public string RemoteCommuterCode
		{
			get { return remoteCommuterCode; }
		}

		protected override void DoRequest()
		{
			RequestHandler.TryUseNetworkLicenseStore();
			ProcessError(Module1.VLSissueRemoteCommuterCode(licenseInfo.FeatureName, licenseInfo.FeatureVersion,
				targetMachineLockCode, checkOutTimeDays, out remoteCommuterCode));
		}
	}
}
