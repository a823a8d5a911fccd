/*
 * Callbacks a license holder implements: it is asked whether it agrees to deactivation, told to
 * deactivate or that deactivation happened, and asked to suspend or resume; bool results marshal
 * as one byte for COM.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using TelveVo.Licensor.Utility;

namespace TelveVo.Licensor
{
	[ComVisibleAttribute(true)]
	[GuidAttribute("30E18EAB-CD77-49c2-99C6-24AE236A7BAE")]
	public interface ILicenseClient
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool QueryDeactivateLicense(string featureName, string featureVersion);
		void DeactivateLicense(string featureName, string featureVersion);
		void NotifyLicenseDeactivated(string featureName, string featureVersion);
		[return: MarshalAs(UnmanagedType.U1)]
		bool SuspendLicense(string featureName, string featureVersion);
		void ResumeLicense(string featureName, string featureVersion);
	}
}
