/*
 * Writes the configuration, then reads back the handler's license count for the caller;
 * LicensesPersisted stays 0 until DoRequest has run.
 */
namespace TelveVo.Licensor
{
    internal class PersistLicensesRequest : Request
    {
        private int licensesPersisted;

        public PersistLicensesRequest()
        {
        }

        public int LicensesPersisted
        {
            get
            {
                int result = licensesPersisted;
                return result;
            }
        }

        protected override void DoRequest()
        {
            RequestHandler.WriteConfiguration();
            licensesPersisted = RequestHandler.GetLicenseCount();
        }
    }
}
