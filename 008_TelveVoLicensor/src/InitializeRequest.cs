/*
 * Runs the handler's start-up as a request.
 */
namespace TelveVo.Licensor
{
    internal class InitializeRequest : Request
    {
        private InitializationMode mode;

        public InitializeRequest(InitializationMode mode)
        {
            bool fullyConstructed = false;
            try
            {
                this.mode = mode;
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
            // The mode enum is reduced to one bool: true only for
            // LoadLicenseFileFromLocalApplicationData, and false for every other mode.
            RequestHandler.Initialize(mode == InitializationMode.LoadLicenseFileFromLocalApplicationData);
        }
    }
}
