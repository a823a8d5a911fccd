using System;
using Microsoft.Win32;

namespace CoreTechReader
{
    /// <summary>
    /// Registers the class as a local server: regasm writes an InprocServer32 key, which is
    /// replaced by LocalServer32 naming this executable.
    /// </summary>
    internal static class COMHelper
    {
        public static void RegasmRegisterLocalServer(Type t)
        {
            using (RegistryKey keyCLSID = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + t.GUID.ToString("B")))
            {
                keyCLSID.DeleteSubKeyTree("InprocServer32", false);
                using (RegistryKey keyLocalServer = keyCLSID.CreateSubKey("LocalServer32"))
                {
                    keyLocalServer.SetValue("", t.Assembly.Location, RegistryValueKind.String);
                }
            }
        }

        public static void RegasmUnregisterLocalServer(Type t)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
        }
    }
}
