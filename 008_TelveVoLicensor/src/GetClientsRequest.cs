using System.Net.Sockets;

namespace TelveVo.Licensor
{
	/// <summary>
	/// Clients and CommutedLicenses stay at their defaults until the request has run.
	/// </summary>
	internal class GetClientsRequest : Request
	{
		private ILicenseInfo licenseInfo;
		private IClientInfo[] clients;
		private int commutedLicenses;

		public GetClientsRequest(ILicenseInfo licenseInfo)
			: base()
		{
			this.licenseInfo = licenseInfo;
		}

		public IClientInfo[] Clients
		{
			get { return clients; }
		}

		public int CommutedLicenses
		{
			get { return commutedLicenses; }
		}
	}
}
