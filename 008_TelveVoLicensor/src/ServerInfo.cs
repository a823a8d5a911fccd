/*
 * Holder of license server details, filled by GetServerInfoRequest from the native server query
 * and handed out as IServerInfo.
 */
using System.Security;
using System.Security.Permissions;

namespace TelveVo.Licensor
{
	internal class ServerInfo : IServerInfo
	{
		private string hostName;
		private string ipAddress;
		private string serverProduct;
		private string serverVersion;

		/// <summary>
		/// Values are stored exactly as given, with no checks; a null stays null.
		/// </summary>
		public ServerInfo(string hostName, string ipAddress, string serverProduct, string serverVersion)
		{
			this.hostName = hostName;
			this.ipAddress = ipAddress;
			this.serverProduct = serverProduct;
			this.serverVersion = serverVersion;
		}

		#region IServerInfo Members

		public string HostName
		{
			get { return this.hostName; }
		}

		public string IpAddress
		{
			get { return this.ipAddress; }
		}

		public string ServerProduct
		{
			get { return this.serverProduct; }
		}

		public string ServerVersion
		{
			get { return this.serverVersion; }
		}

		#endregion
	}
}
