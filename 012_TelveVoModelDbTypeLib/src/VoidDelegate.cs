#region Using directives.

using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	/// <summary>
	/// used for scheulding model db synchronization
	/// </summary>	
	[ComVisible(false)]
	public delegate void VoidDelegate( ); // used for sync with remote dbs
}
