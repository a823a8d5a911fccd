/*
 * Installs a commuter license code into the internal license store. The constructor only keeps the
 * string, and the work happens in DoRequest when the request runs.
 */
namespace TelveVo.Licensor
{
    internal partial class AddCommuterLicenseRequest : Request
    {
        private string commuterLicenseString;

        public AddCommuterLicenseRequest(string commuterLicenseString)
        {
            bool fullyConstructed = false;
            try
            {
                this.commuterLicenseString = commuterLicenseString;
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
            RequestHandler.TryUseInternalLicenseStore();
            // ProcessError returns only for status 0; any other status throws.
            ProcessError(Module1.VLSaddCommuterCode(commuterLicenseString));
        }
    }
}
