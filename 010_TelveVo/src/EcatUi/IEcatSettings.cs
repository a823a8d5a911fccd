using System.Runtime.InteropServices;

namespace TelveVo.EcatUi {
    /// <summary>
    /// Interface for managing startup settings.
    /// </summary>
    [GuidAttribute("6A1BB3BB-9C20-4434-BF3E-7B6C07CCDC5D"),ComVisible(true)]
    public interface IEcatSettings {
        /// <summary>
        /// Specify the culture by it's name, for example "fi-FI".
        /// </summary>
        string CultureName { get; set; } // culture name given in CultureInfo.Name, an empty string is interpreted null and means using default culture from system settings
    }
}
