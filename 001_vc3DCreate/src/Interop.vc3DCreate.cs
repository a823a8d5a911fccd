/*
 * Connects .NET code to COM event sources for two outgoing event interfaces through the standard
 * COM connection-point mechanism. Each event provider holds an object cast to
 * IConnectionPointContainer. Its Init looks up the connection point for one event interface by
 * interface ID and creates an empty list for sink helpers. Each sink helper implements one event
 * interface and carries an integer field set to zero on construction. Dispose on a provider runs
 * its Finalize and then suppresses finalization.
 */
namespace vc3DCreate
{
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
  public sealed class Ivcc3DCreateEvents_SinkHelper : Ivcc3DCreateEvents
  {
    public int m_dwCookie;
    internal Ivcc3DCreateEvents_SinkHelper()
    {
      m_dwCookie = 0;
    }
  }

  internal sealed partial class Ivcc3DCreateEvents_EventProvider : Ivcc3DCreateEvents_Event, System.IDisposable
  {
    private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
    private System.Collections.ArrayList m_aEventSinkHelpers;
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    /// <summary>
    /// Until this runs, m_ConnectionPoint and m_aEventSinkHelpers stay null, because they are
    /// assigned only here.
    /// </summary>
    private void Init()
    {
      System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
      System.Guid tempGuid;
      // The sixteen bytes form the event interface's ID in System.Guid byte order, where the first
      // three groups are little-endian.
      tempGuid = new System.Guid(new byte[]
      {
        0x59,
        0xAF,
        0x71,
        0x45,
        0x68,
        0x89,
        0xf9,
        0x40,
        0x9a,
        0x5e,
        0x1b,
        0x7e,
        0x67,
        0xa0,
        0x6f,
        0x86
      });
      // The ComTypes signature returns no HRESULT, so a lookup failure surfaces as an exception
      // and the connection point is left unassigned.
      m_ConnectionPointContainer.FindConnectionPoint(ref tempGuid,out tempConnectionPoint);
      m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)tempConnectionPoint;
      m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Only stores the container, throwing InvalidCastException if the object lacks
    /// IConnectionPointContainer; Init is not called here.
    /// </summary>
    public Ivcc3DCreateEvents_EventProvider(object RCWObject)
    {
      m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)RCWObject;
    }

    public void Dispose()
    {
      // Finalize runs first, and SuppressFinalize then keeps the garbage collector from running it
      // a second time.
      Finalize();
      System.GC.SuppressFinalize(this);
    }
  }

  [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  public sealed class IvcApplicationControlEvents_SinkHelper : vcCOM.IvcApplicationControlEvents
  {
    public int m_dwCookie;
    internal IvcApplicationControlEvents_SinkHelper()
    {
      m_dwCookie = 0;
    }
  }

  internal sealed partial class IvcApplicationControlEvents_EventProvider : IvcApplicationControlEvents_Event, System.IDisposable
  {
    private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
    private System.Collections.ArrayList m_aEventSinkHelpers;
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    private void Init()
    {
      System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
      System.Guid tempGuid;
      // Same lookup pattern as the other provider, but for the application-control event
      // interface's ID.
      tempGuid = new System.Guid(new byte[]
      {
        0xec,
        0x84,
        0xcc,
        0x54,
        0xb6,
        0xa5,
        0xad,
        0x41,
        0x9a,
        0xdd,
        0xf5,
        0xa9,
        0x62,
        0x4b,
        0x7d,
        0xec
      });
      m_ConnectionPointContainer.FindConnectionPoint(ref tempGuid,out tempConnectionPoint);
      m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)tempConnectionPoint;
      m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    /// <summary>
    /// As with the other provider, the cast fails for objects without IConnectionPointContainer,
    /// and Init still has to run separately.
    /// </summary>
    public IvcApplicationControlEvents_EventProvider(object RCWObject)
    {
      m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)RCWObject;
    }

    public void Dispose()
    {
      Finalize();
      System.GC.SuppressFinalize(this);
    }
  }
}
