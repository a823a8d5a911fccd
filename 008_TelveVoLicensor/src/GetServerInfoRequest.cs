using TelveVo.Licensor.Utility;

namespace TelveVo.Licensor
{
	/// <summary>
	/// ServerInfo is null until the request has run.
	/// </summary>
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
	}
}
