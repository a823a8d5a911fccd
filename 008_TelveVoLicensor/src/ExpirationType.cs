/*
 * Tells how a license ends: never, on a set date, or after trial days.
 */
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisibleAttribute(true)]
	[GuidAttribute("0E9C0D40-5DBC-4c3f-9865-B14FFC0DF70F")]
	public enum ExpirationType
	{
		Perpetual = 0,
		EndDate = 1,
		TrialPeriod = 2
	}
}
