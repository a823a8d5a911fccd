/*
 * COM-visible counts for one feature version: total, issued and commuted licenses, and the
 * commuter licenses still available.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("73C56E4F-3D73-420c-9D3F-9800330F3FE9")]
	public interface IFeatureInfo
	{
		string Name { get; }
		string Version { get; }
		int TotalLicenseCount { get; }
		int IssuedLicenseCount { get; }
		int CommutedLicenseCount { get; }
		int CommuterLicensesAvailableCount { get; }
	}
}
