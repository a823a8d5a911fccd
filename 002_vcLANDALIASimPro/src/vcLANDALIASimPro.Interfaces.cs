// The interop half of the control's type library that the wrapper classes name: its coclass and
// event interfaces and the cleanup of the event providers. The events interfaces carry no event
// that the repo handles.
namespace vcLANDALIASimPro
{
    using System.Runtime.InteropServices;

    [Guid("791F8B71-A75F-4137-95FE-F34D871312B6")]
    public interface IvccLANDALIASimProEvents
    {
    }

    public interface IvccLANDALIASimProEvents_Event
    {
    }

    public interface IvcApplicationControlEvents_Event
    {
    }

    public interface vccLANDALIASimProControl : vcCOM.IvcApplicationControl, IvcApplicationControlEvents_Event
    {
    }

    internal sealed partial class IvccLANDALIASimProEvents_EventProvider
    {
#pragma warning disable 465
        /// <summary>Unadvises every sink still attached and releases the connection point.</summary>
        public void Finalize()
        {
            if (this.m_ConnectionPoint == null)
                return;
            foreach (IvccLANDALIASimProEvents_SinkHelper sink in this.m_aEventSinkHelpers)
                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            Marshal.ReleaseComObject(this.m_ConnectionPoint);
            this.m_ConnectionPoint = null;
        }
#pragma warning restore 465
    }

    internal sealed partial class IvcApplicationControlEvents_EventProvider
    {
#pragma warning disable 465
        /// <summary>Unadvises every sink still attached and releases the connection point.</summary>
        public void Finalize()
        {
            if (this.m_ConnectionPoint == null)
                return;
            foreach (IvcApplicationControlEvents_SinkHelper sink in this.m_aEventSinkHelpers)
                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            Marshal.ReleaseComObject(this.m_ConnectionPoint);
            this.m_ConnectionPoint = null;
        }
#pragma warning restore 465
    }
}
