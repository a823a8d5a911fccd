using System.Runtime.InteropServices;

using vcCOM;

namespace CoreTechReader
{
    /// <summary>
    /// The interface the host calls on CoreTechObject.
    /// </summary>
    [Guid(CoreTechObject.InterfaceId), ComVisible(true)]
    public interface ICoreTechObject
    {
        string getModel(IvcApplication vcApp, string file, string schema, int collapsed, double tesselation);

        void GetProcessThreadID(out uint processId, out uint threadId);
    }
}
