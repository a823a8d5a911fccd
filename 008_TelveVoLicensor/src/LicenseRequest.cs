/*
 * Base for handle requests; they all share the static localHandles list.
 */
using System.Collections.Generic;

namespace TelveVo.Licensor
{
    internal abstract class LicenseRequest : Request
    {
        public LicenseRequest()
        {
        }

        protected static List<uint> localHandles = new List<uint>();
    }
}
