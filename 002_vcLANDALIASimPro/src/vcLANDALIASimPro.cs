namespace vcLANDALIASimPro
{
    using System.Runtime.InteropServices;
    using System;

    /// <summary>Sink helper for the IvccLANDALIASimProEvents interface.</summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class IvccLANDALIASimProEvents_SinkHelper : IvccLANDALIASimProEvents
    {
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this sink; Unadvise needs the same value
        /// to detach it, so it must be kept per sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>Initializes a new instance of the IvccLANDALIASimProEvents_SinkHelper class.</summary>
        internal IvccLANDALIASimProEvents_SinkHelper()
        {
            // Zero marks a sink that has not been advised yet.
            this.m_dwCookie = 0;
        }
    }

    /// <summary>Event binding helper class for the IvccLANDALIASimProEvents interface.</summary>
    internal sealed partial class IvccLANDALIASimProEvents_EventProvider : IvccLANDALIASimProEvents_Event, IDisposable
    {
        /// <summary>Field to store the connection point container object.</summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>Field to store the sink helper objects that have been allocated and advised. </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>Field for the connection point interface used to manage event sinks.</summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>Finds the connection point to the event sink interface and obtains an IConnectionPoint interface.</summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;

            // Interface ID of the event interface; FindConnectionPoint matches on it exactly, so
            // the bytes must stay as they are.
            System.Guid temp_guid = new System.Guid(new byte[] { 0x71, 0x8b, 0x1f, 0x79, 0x5f, 0xa7, 0x37, 0x41, 0x95, 0xfe, 0xf3, 0x4d, 0x87, 0x13, 0x12, 0xb6 });
            // Throws if the container has no connection point for this interface, leaving
            // m_ConnectionPoint and the sink list unset.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref temp_guid, out pConnectionPoint);
            this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pConnectionPoint;

            // The list is created only after the connection point is found, so its being null
            // means Init has not completed.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>Initializes a new instance of the IvccLANDALIASimProEvents_EventProvider class.</summary>
        public IvccLANDALIASimProEvents_EventProvider(System.Object container)
        {
            // The cast throws InvalidCastException if the object is not a connection point
            // container; no lookup happens until Init runs.
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>Releases resources used by the event provider.</summary>
        public void Dispose()
        {
            // Runs the finalizer's cleanup on demand; suppressing finalization afterwards stops
            // the same cleanup from running again on the GC thread.
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>Sink helper for the vcCOM.IvcApplicationControlEvents interface.</summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IvcApplicationControlEvents_SinkHelper : vcCOM.IvcApplicationControlEvents
    {
        /// <summary>
        /// Cookie from Advise; needed to Unadvise this particular sink later.
        /// </summary>
        public int m_dwCookie;

        /// <summary>Initializes a new instance of the IvcApplicationControlEvents_SinkHelper class.</summary>
        internal IvcApplicationControlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }

    /// <summary>Event binding helper class for the vcCOM.IvcApplicationControlEvents interface.</summary>
    internal sealed partial class IvcApplicationControlEvents_EventProvider : IvcApplicationControlEvents_Event, IDisposable
    {
        /// <summary>Field to store the connection point container object.</summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>Field to store the sink helper objects that have been allocated and advised. </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>Field for the connection point interface used to manage event sinks.</summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>Finds the connection point to the event sink interface and obtains an IConnectionPoint interface.</summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;

            // Interface ID of the application-control event interface, passed to
            // FindConnectionPoint.
            System.Guid temp_guid = new System.Guid(new byte[] { 0xEC, 0x84, 0xCC, 0x54, 0xB6, 0xA5, 0xAD, 0x41, 0x9A, 0xDD, 0xF5, 0xA9, 0x62, 0x4B, 0x7D, 0xEC });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref temp_guid, out pConnectionPoint);
            this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pConnectionPoint;

            // Created after a successful lookup, as in the other provider.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>Initializes a new instance of the IvcApplicationControlEvents_EventProvider class.</summary>
        public IvcApplicationControlEvents_EventProvider(System.Object container)
        {
            // Only stores the container; a wrong object type fails here with InvalidCastException.
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>Releases resources used by the event provider.</summary>
        public void Dispose()
        {
            // Cleanup runs now, and finalization is then suppressed so it does not repeat.
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
