/*
 * Obtains a license handle for a feature name and version. After the request runs, the handle is
 * read with GetHandle. It is also added to the shared localHandles list, which
 * UpdateLicensesRequest renews and ReleaseLicenseRequest removes from.
 */
namespace TelveVo.Licensor
{
    internal partial class RequestLicenseRequest : LicenseRequest
    {
        private string featureName;
        private string featureVersion;
        private uint handle;

        public RequestLicenseRequest(string featureName, string featureVersion)
        {
            bool fullyConstructed = false;
            try
            {
                this.featureName = featureName;
                this.featureVersion = featureVersion;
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

        public uint GetHandle()
        {
            uint result = this.handle;
            return result;
        }

        /// <summary>
        /// Requests the license from the license server if one is configured, else from the local
        /// store; a granted handle is kept in localHandles for renewal.
        /// </summary>
        protected override unsafe void DoRequest()
        {
            uint newHandle = 0;
            bool network = RequestHandler.TryUseNetworkLicenseStore();

            if (!network)
                RequestHandler.TryUseInternalLicenseStore();
            // A LicenseServerException marks the server unreachable only when the server was
            // chosen, and it is then rethrown. In that case handle stays 0 and nothing is added to
            // localHandles.
            try
            {
                ProcessError(Module1.LSRequest(featureName, featureVersion, &newHandle));
            }
            catch (LicenseServerException)
            {
                if (network)
                    RequestHandler.SetLastNetworkAccessStatus(false);
                throw;
            }
            if (network)
                RequestHandler.SetLastNetworkAccessStatus(true);
            // handle is set only after ProcessError returns, which happens only on status 0.
            handle = newHandle;
            localHandles.Add(handle);
        }
    }
}
