/*
 * Carries the license server choice, host and port into RequestHandler.SetLicenseServer when the
 * request runs. LicenseStore's UseNetworkServer, NetworkServerHost and NetworkServerPort read the
 * handler's values back.
 */
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
    internal class SetNetworkServerRequest : Request
    {
        private bool useNetworkServer;
        private string serverHost;
        private int serverPort;

        public SetNetworkServerRequest([MarshalAs(UnmanagedType.U1)] bool useNetworkServer, string serverHost, int serverPort)
        {
            bool fullyConstructed = false;
            try
            {
                this.useNetworkServer = useNetworkServer;
                this.serverHost = serverHost;
                this.serverPort = serverPort;
                fullyConstructed = true;
            }
             finally
            {
                if (!fullyConstructed)
                {
                    Dispose(true);
                }
            }
        }

        protected override void DoRequest()
        {
            // Host and port are passed along unchanged whether or not useNetworkServer is set.
            RequestHandler.SetLicenseServer(useNetworkServer, serverHost, serverPort);
        }
    }
}
