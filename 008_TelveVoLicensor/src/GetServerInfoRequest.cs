/*
 * Fetches the configured license server's host, address, product and version into a ServerInfo.
 */
using TelveVo.Licensor.Utility;

namespace TelveVo.Licensor
{
	internal class GetServerInfoRequest : Request
	{
		IServerInfo serverInfo;

		public GetServerInfoRequest()
			: base()
		{
			serverInfo = null;
		}

		public IServerInfo ServerInfo
		{
			get { return this.serverInfo; }
		}

		/// <summary>
		/// Asks the configured license server for its details; without one, ServerInfo stays null.
		/// </summary>
		protected override void DoRequest()
		{
			string hostName, ipAddress, serverProduct, serverVersion;

			if (!RequestHandler.TryUseNetworkLicenseStore())
				return;
			uint status = Module1.VLSgetServerInfo(out hostName, out ipAddress, out serverProduct, out serverVersion);
			// The network status is recorded before ProcessError handles the status, so a failed
			// call is noted too.
			RequestHandler.SetLastNetworkAccessStatus(status == 0);
			ProcessError(status);
			serverInfo = new ServerInfo(hostName, ipAddress, serverProduct, serverVersion);
		}
	}
}
