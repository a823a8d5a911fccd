/*
 * Constants and Windows imports that let the local server put CoreTechObject's class factory into
 * COM's class table, take it out again, and read the ids of the calling process and thread.
 */
using System.Runtime.InteropServices;

namespace CoreTechReader
{
    /// <summary>
    /// HRESULTs and the Windows calls of the local server.
    /// </summary>
    internal static class NativeMethod
    {
        public const int S_OK = 0;
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        public const uint CLSCTX_LOCAL_SERVER = 4;
        public const uint REGCLS_MULTIPLEUSE = 1;

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// The cookie it returns must be kept and passed to CoRevokeClassObject when serving ends.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(ref System.Guid rclsid, [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);
    }
}
