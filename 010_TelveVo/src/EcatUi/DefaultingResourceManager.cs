using System.Text;
using System.Resources;
using System.Reflection;

namespace TelveVo.EcatUi
{
    /// <summary>
    /// Defaults to the original resource name if no resource exists.
    /// </summary>
    class DefaultingResourceManager : ResourceManager
    {
        /// <summary>
        /// Looks up resources like ResourceManager but returns the key itself when no entry exists.
        /// </summary>
        public DefaultingResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
        {

        }

        /// <summary>
        /// Defaults to the original text
        /// </summary>
        public override string GetString(string name)
        {
            // Only this overload falls back; the culture-specific overload still returns null for
            // a missing key.
            string value = base.GetString(name);
            if (value == null)
            {
                value = name;
            }
            return value;
        }

    }
}
