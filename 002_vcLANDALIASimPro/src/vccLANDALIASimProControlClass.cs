#pragma warning disable 1591

namespace vcLANDALIASimPro
{
    /// <summary>
    /// ComImport has the runtime activate the COM class by this GUID. ComSourceInterfaces exposes
    /// its events through the implemented IvcApplicationControlEvents_Event interface.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("35C79A19-5950-4700-B0B8-6D3317A4FA3F")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(34)))]
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.ComSourceInterfacesAttribute("vcCOM.IvcApplicationControlEvents, Interop.vcCOM, Version=1.5.0.0, Culture=neutral, PublicKeyToken=null\0\0")]
    public class vccLANDALIASimProControlClass : vcCOM.IvcApplicationControl, vccLANDALIASimProControl, IvcApplicationControlEvents_Event
    {
        /// <summary>
        /// Dispatch ID 1 routes late-bound calls to this property.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern global::vcCOM.IvcApplication Application
        {
            // InternalCall with extern leaves the getter bodiless, so each read goes to the COM
            // object.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
}
#pragma warning restore 1591
