/*
 * A client holding a license: the license held and the client's host name.
 */
namespace TelveVo.Licensor
{
	public interface IClientInfo
	{
		ILicenseInfo License { get; }
		string HostName { get; }
	}
}
