using System.Threading;

namespace CoreTechReader
{
    /// <summary>
    /// Counts the live COM objects of the local server; the server ends once the last one is gone.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ReferenceCountedObject
    {
        private static int objectCount;

        /// <summary>Set when the last object is released.</summary>
        internal static readonly ManualResetEvent Released = new ManualResetEvent(false);

        public ReferenceCountedObject()
        {
            Interlocked.Increment(ref objectCount);
        }

        ~ReferenceCountedObject()
        {
            if (Interlocked.Decrement(ref objectCount) == 0)
                Released.Set();
        }
    }
}
