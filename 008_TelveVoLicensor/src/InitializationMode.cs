namespace TelveVo.Licensor
{
	/// <summary>
	/// Chooses whether the licensor is started for a client or for a server manager.
	/// </summary>
	public enum InitializationMode
	{
		Client,
		ServerManager,
		/// <summary>
		/// The client mode's name for the initialize request: a client reads its licences and
		/// server settings from the local settings file (RequestHandler.IsLocalMode).
		/// </summary>
		LoadLicenseFileFromLocalApplicationData = Client
	}
}
