using System;
using System.Runtime.InteropServices;

namespace CoreTechReader
{
    /// <summary>
    /// The local server: registers the class factory of CoreTechObject with COM and serves until the
    /// last object is released (collected).
    /// </summary>
    internal static class Program
    {
        [MTAThread]
        private static void Main()
        {
            Guid clsid = new Guid(CoreTechObject.ClassId);
            uint cookie;
            int hr = NativeMethod.CoRegisterClassObject(ref clsid, new CoreTechObjectClassFactory(), NativeMethod.CLSCTX_LOCAL_SERVER, NativeMethod.REGCLS_MULTIPLEUSE, out cookie);
            if (hr != NativeMethod.S_OK)
                Marshal.ThrowExceptionForHR(hr);
            while (!ReferenceCountedObject.Released.WaitOne(5000))
                GC.Collect();
            NativeMethod.CoRevokeClassObject(cookie);
        }
    }
}
