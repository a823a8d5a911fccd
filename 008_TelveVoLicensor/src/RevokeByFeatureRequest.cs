/*
 * Revokes a count of licenses for one feature through the internal store, using a revocation
 * password, and keeps the ticket the runtime returns. The caller reads the ticket with
 * GetRevocationTicket after the request runs.
 */
namespace TelveVo.Licensor
{
    internal partial class RevokeByFeatureRequest : Request
    {
        private string featureName;
        private string featureVersion;
        private int count;
        private string revocationPassword;
        private string revocationTicket;

        public RevokeByFeatureRequest(string featureName, string featureVersion, int count, string revocationPassword)
        {
            bool fullyConstructed = false;
            try
            {
                this.featureName = featureName;
                this.featureVersion = featureVersion;
                this.count = count;
                this.revocationPassword = revocationPassword;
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

        public string GetRevocationTicket()
        {
            // Null before DoRequest runs; afterwards it holds whatever the native call wrote to
            // its out parameter.
            string result = revocationTicket;
            return result;
        }

        protected override void DoRequest()
        {
            RequestHandler.TryUseInternalLicenseStore();
            ProcessError(Module1.VLSrevokeByFeature(featureName, featureVersion, count, revocationPassword,
                out revocationTicket));
        }
    }
}
