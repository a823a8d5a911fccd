namespace TelveVo.Licensor
{
	/// <summary>
	/// Chooses whether the licensor is started for a client or for a server manager.
	/// </summary>
	public enum InitializationMode
	{
		Client,
		ServerManager
	}
}
