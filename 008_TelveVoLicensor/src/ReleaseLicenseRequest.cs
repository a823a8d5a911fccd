namespace TelveVo.Licensor
{
    internal partial class ReleaseLicenseRequest : LicenseRequest
    {
        private uint handle;

        /// <summary>
        /// Takes a handle obtained from an earlier license request.
        /// </summary>
        public ReleaseLicenseRequest(uint handle)
        {
            bool fullyConstructed = false;
            try
            {
                this.handle = handle;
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
