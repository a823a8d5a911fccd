/*
 * Declares a COM-imported control class whose members run in the registered COM object, exposing
 * its Application property and events to .NET.
 */
namespace vc3DCreate
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using vcCOM;
    
    
    /// <summary>
    /// With ComImport and this Guid, new creates the registered COM class.
    /// </summary>
    [ComImport]
    [Guid("6DA9C065-8422-4D83-B15C-E918B2CAADAD")]
    [ComSourceInterfaces("vcCOM.IvcApplicationControlEvents, Interop.vcCOM, Version=1.5.0.0, Cult" +
        "ure=neutral, PublicKeyToken=null\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ClassInterface(ClassInterfaceType.None)]
    public class vcc3DCreateControlClass : vcCOM.IvcApplicationControl, vcc3DCreateControl, IvcApplicationControlEvents_Event
    {
        [DispId(1)]
        public virtual extern vcCOM.IvcApplication Application
        {
            // The extern getter has no managed body, so the call goes to the COM object and its
            // result is marshaled as an interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
