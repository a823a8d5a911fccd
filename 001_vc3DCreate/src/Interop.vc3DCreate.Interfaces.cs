// The interop half of the application's type library that the wrapper classes name: its default
// and coclass interfaces, its event interfaces and the cleanup of the event providers. The events
// interfaces carry no event that the repo handles.
namespace vc3DCreate
{
    using System.Runtime.InteropServices;

    public interface Ivcc3DCreate
    {
    }

    [Guid("4571AF59-8968-40F9-9A5E-1B7E67A06F86")]
    public interface Ivcc3DCreateEvents
    {
    }

    public interface Ivcc3DCreateEvents_Event
    {
    }

    public interface vcc3DCreate : Ivcc3DCreate, Ivcc3DCreateEvents_Event
    {
    }

    public interface IvcApplicationControlEvents_Event
    {
    }

    public interface vcc3DCreateControl : vcCOM.IvcApplicationControl, IvcApplicationControlEvents_Event
    {
    }

    internal sealed partial class Ivcc3DCreateEvents_EventProvider
    {
#pragma warning disable 465
        /// <summary>Unadvises every sink still attached and releases the connection point.</summary>
        public void Finalize()
        {
            if (m_ConnectionPoint == null)
                return;
            foreach (Ivcc3DCreateEvents_SinkHelper sink in m_aEventSinkHelpers)
                m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
        }
#pragma warning restore 465
    }

    internal sealed partial class IvcApplicationControlEvents_EventProvider
    {
#pragma warning disable 465
        /// <summary>Unadvises every sink still attached and releases the connection point.</summary>
        public void Finalize()
        {
            if (m_ConnectionPoint == null)
                return;
            foreach (IvcApplicationControlEvents_SinkHelper sink in m_aEventSinkHelpers)
                m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
        }
#pragma warning restore 465
    }
}
