/*
 * COM class factory that makes a new CoreTechObject on each CreateInstance call and returns its
 * ICoreTechObject pointer, throwing the matching HRESULT for aggregation or an unknown id.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreTechReader
{
    /// <summary>
    /// CoreTechObjectClassFactory 的摘要说明。
    /// </summary>
    /// 
    class CoreTechObjectClassFactory : IClassFactory
    {
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;

            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(NativeMethod.CLASS_E_NOAGGREGATION);
            }

            // Accepts the class GUID and two fixed COM interface ids; any of them yields the
            // ICoreTechObject pointer.
            if ((riid == new System.Guid(CoreTechObject.ClassId)) ||
                (riid == new System.Guid("00020400-0000-0000-C000-000000000046")) ||
                (riid == new System.Guid("00000000-0000-0000-C000-000000000046")))
            {
                ppvObject = Marshal.GetComInterfaceForObject(new CoreTechObject(), typeof(ICoreTechObject));
            }
            else
            {
                Marshal.ThrowExceptionForHR(NativeMethod.E_NOINTERFACE);
            }

            return NativeMethod.S_OK;
        }

        public int LockServer(bool fLock)
        {
            // fLock is ignored; success is always reported.
            return NativeMethod.S_OK;
        }
    }
}
