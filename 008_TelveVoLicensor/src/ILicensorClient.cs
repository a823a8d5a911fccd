/*
 * Callback told when a license renewal fails, with the grace seconds left, or when it succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisibleAttribute(true)]
	[Guid("9079AD83-35F2-4b5a-86FA-3A8D61A7CE5C")]
	public interface ILicensorClient
	{
		void NotifyLicenseRenewalFailed(int graceTimeSecondsLeft);

		void NotifyLicenseRenewed();
	}
}
