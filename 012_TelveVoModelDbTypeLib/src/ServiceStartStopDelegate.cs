/*
 * Declares a parameterless callback type whose bool result reports its outcome.
 */
#region Using directives.

using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	[ComVisible(false)]
	public delegate bool ServiceStartStopDelegate( );
}
