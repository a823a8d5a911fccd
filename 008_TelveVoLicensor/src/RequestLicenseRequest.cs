namespace TelveVo.Licensor
{
    internal partial class RequestLicenseRequest : LicenseRequest
    {
        private string featureName;
        private string featureVersion;
        /// <summary>
        /// Set only while the request runs; read it after completion.
        /// </summary>
        private uint handle;

        /// <summary>
        /// Name and version together identify the feature whose license is requested.
        /// </summary>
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
    }
}
