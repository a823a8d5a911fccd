/*
 * Adds a license string to the licensing runtime. The request only keeps the string, and DoRequest
 * forwards it to the static InstallLicense, which other code can also call directly without a
 * request object.
 */
namespace TelveVo.Licensor
{
    internal partial class AddLicenseRequest : Request
    {
        private string licenseString;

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

        protected override void DoRequest()
        {
            InstallLicense(licenseString);
        }

        /// <summary>
        /// Decodes and verifies a license string, hands its feature to the licensing runtime and
        /// remembers the license (also used for the licenses read from the settings file).
        /// </summary>
        internal static void InstallLicense(string licenseString)
        {
            string hashCode, cleanString, featureName, featureVersion;
            System.DateTime? expirationDate;
            bool isExclusive;

            // The decoded text is what the runtime receives; the hash and the cleaned string are
            // used only for the record kept by RequestHandler.
            string decodedString = Licensor.DecodeLicenseString(licenseString, out hashCode, out cleanString);
            // A false result throws a CodeErrorException before any store is touched, so a string
            // that cannot be parsed adds nothing.
            if (!Licensor.ParseDecodedString(decodedString, out featureName, out featureVersion,
                out expirationDate, out isExclusive))
            {
                throw new CodeErrorException(I18n.GetString((uint)I18nId.LicensorDecodeLicenseError));
            }
            RequestHandler.TryUseInternalLicenseStore();
            ProcessError(Module1.VLSaddFeature(decodedString));
            // The license is recorded only after VLSaddFeature succeeds, because ProcessError
            // throws on any nonzero status.
            RequestHandler.AddLicenseString(cleanString, decodedString, hashCode);
        }
    }
}
