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
	}
}
