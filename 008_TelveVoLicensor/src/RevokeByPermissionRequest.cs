/*
 * Revokes the features named in affectedFeatures against a permission ticket through the internal
 * store. It keeps the revocation ticket the runtime hands back, which GetRevocationTicket returns.
 */
namespace TelveVo.Licensor
{
    internal partial class RevokeByPermissionRequest : Request
    {
        private string permissionTicket;
        private string affectedFeatures;
        private string revocationTicket;

        public RevokeByPermissionRequest(string permissionTicket, string affectedFeatures)
        {
            bool fullyConstructed = false;
            try
            {
                this.permissionTicket = permissionTicket;
                this.affectedFeatures = affectedFeatures;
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
            // Null until DoRequest has run.
            string result = revocationTicket;
            return result;
        }

        protected override void DoRequest()
        {
            RequestHandler.TryUseInternalLicenseStore();
            ProcessError(Module1.VLSrevokeByPermission(permissionTicket, affectedFeatures, out revocationTicket));
        }
    }
}
