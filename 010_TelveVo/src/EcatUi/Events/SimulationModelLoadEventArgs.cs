/*
 * Holds the URIs of the models to load.
 */
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi.Events {
    [ComVisible(true) , GuidAttribute("C0354882-F0EB-4bf1-845E-B559793F08D2")]
    public struct SimulationModelLoadEventArgs {
        public string [] Uris;

        /// <summary>
        /// A null uri gives a null Uris array rather than an array holding null. Any other uri
        /// gives a one-element array.
        /// </summary>
        public SimulationModelLoadEventArgs( string uri ) {
            if (uri != null) {
                Uris = new string[1];
                Uris[0] = uri;
            } else {
                Uris = null;
            }
        }
        public SimulationModelLoadEventArgs(string[] uris) {
            Uris = uris;
        }
    }
}
