namespace TelveVo.Licensor
{
    internal partial class AddLicenseRequest : Request
    {
        private string licenseString;

        /// <summary>
        /// Stores the license string for the request to run later.
        /// </summary>
        public AddLicenseRequest(string licenseString)
        {
            bool fullyConstructed = false;
            try
            {
                this.licenseString = licenseString;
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
    }
}
