/*
 * Renews every handle in localHandles through the network store. The first nonzero status throws
 * through ProcessError and stops the loop, so the later handles are not renewed.
 */
namespace TelveVo.Licensor
{
    internal class UpdateLicensesRequest : LicenseRequest
    {
        public UpdateLicensesRequest()
        {
        }

        protected unsafe override void DoRequest()
        {
            RequestHandler.TryUseNetworkLicenseStore();
            foreach (uint i in LicenseRequest.localHandles)
            {
                uint error_code = Module1.LSUpdate(i, 0, 0, 0, null);
                if (error_code != 0)
                {
                    Request.ProcessError(error_code);
                }
            }
        }
    }
}
