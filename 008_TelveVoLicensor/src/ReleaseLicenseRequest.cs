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

        /// <summary>
        /// Releases the handle; it stays in localHandles (and is renewed) unless the release succeeds.
        /// </summary>
        protected override void DoRequest()
        {
            ProcessError(Module1.LSRelease(handle));
            localHandles.Remove(handle);
        }
    }
}
