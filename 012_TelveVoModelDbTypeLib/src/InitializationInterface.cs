/*
 * Declares a COM-visible contract for setting ProductVersion and checking initialization. Dispose
 * is declared directly since the interface does not extend IDisposable.
 */
#region Using directives.

using System;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region InitializationInterface

	[ComVisible(true)]
	[Guid("C1193EBC-E915-4550-ADCB-C46FE0F23450")]
    public interface InitializationInterface 
	{
		ProductVersion ProductVersion 
		{ 
			get;			
			set;
		}
		bool IsInitialized 
		{
			get;
		}
	    void Dispose();
	}

	#endregion
}
