using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Security.Principal;

namespace TelveVo.Licensor
{
    /// <summary>
    /// Installer backing the custom action for injecting license keys to the system. Each feature is
    /// specified as the Feature Name, a comma and the Feature Version; features are separated by a semi-colon.
    /// </summary>
    [RunInstaller(true)]
    public class LicensingInstaller : Installer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LicensingInstaller()
        {
            // Attach Windows principals to threads of the current domain
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
        }

        #region Install method

        /// <summary>
        /// Install routine.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            // Every failure is logged and then rethrown, so the installer still sees the error and
            // can roll back.
            try
            {
                // Runs the base installer steps before any feature is registered.
                base.Install(stateSaver);

                // A missing Features parameter makes Split throw, and that error is logged below.
                var features = Context.Parameters["Features"]; // Name,Version pairs, separated by semi-colon
                var productCode = Context.Parameters["ProductCode"]; // This installers GUID
                // Throws FormatException unless ProductCode is a valid GUID.
                var productGuid = new Guid(productCode);

                // Iterate through the list of features
                var feature_sets = features.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Stops at the first feature that fails; features registered earlier are not
                // undone here.
                foreach (var set in feature_sets)
                {
                    // A set without a comma makes pairs[1] throw IndexOutOfRangeException. Text
                    // after a second comma is ignored, and spaces are not trimmed.
                    var pairs = set.Split(',');
                    InstallFeature(productGuid, pairs[0], pairs[1]);
                }
            }
            catch (Exception ex)
            {
                // Logged before rethrowing so the details reach the install log even if the caller
                // shows only a short message.
                Context.LogMessage(String.Format("Exception of type {0} occurred during SafeNet system initialization.\n" +
                    "Message: {1}\nSource: {2}\nStack trace:\n  {3}\n", ex.GetType().Name, ex.Message,
                    ex.Source, ex.StackTrace));
                throw;
            }
        }
        #endregion Install method

        /// <summary>
        /// Wrapper for InitStandaloneSystem method
        /// </summary>
        /// <param name="installerId">GUID of the API installer</param>
        /// <param name="name">Feature Name</param>
        /// <param name="version">Feature Version</param>
        /// <returns>True on success, false if the feature was already installed</returns>
        public static bool InstallFeature(Guid installerId, String name, String version)
        {
            bool retVal;

            // The status is a bit set, so several flags can be set at once.
            var status = Lsinit.InitStandaloneSystem(installerId.ToString(), name, version);
            // Only an all-zero status counts as full success.
            if (status == LsStatusCode.ERR_KEY_INFO_SUCCESS)
                retVal = true;
            else if ((status & (LsStatusCode.ERR_INIT_INFO_EXISTS | LsStatusCode.ERR_INIT_FILE_INFO_EXISTS)) != 0)
                retVal = false;
            else
            {
                // Any status that has no "exists" bit set is a hard failure, even if it also
                // carries other flags. A status with an "exists" bit is taken as already
                // installed, even if it also has error bits.
                var ex = new FeatureInstallException(name, version, status);
                throw ex;
            }
            return retVal;
        }
    }
}
