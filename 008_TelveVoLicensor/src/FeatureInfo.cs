/*
 * Holds license counts for one feature name and version and merges the counts coming from the
 * local store with those from a license server. The constructor records which of the two sources
 * supplied the first counts, and AddCounts adds the other source's counts once. The getters return
 * the running totals.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
    internal class FeatureInfo : IFeatureInfo
    {
        private string featureName;
        private string featureVersion;
        private int totalLicenseCount;
        private int issuedLicenseCount;
        private int commutedLicenseCount;
        private int commuterLicensesAvailableCount;
        /// <summary>
        /// standaloneAdded and networkAdded mark which source has already contributed; together
        /// they limit each entry to one contribution per source.
        /// </summary>
        private bool standaloneAdded;
        private bool networkAdded;

        public FeatureInfo([MarshalAs(UnmanagedType.U1)] bool isStandalone, string featureName, string featureVersion, int totalLicenseCount, int issuedLicenseCount, int commutedLicenseCount, int commuterLicensesAvailableCount)
        {
            this.featureName = featureName;
            this.featureVersion = featureVersion;
            this.totalLicenseCount = totalLicenseCount;
            this.issuedLicenseCount = issuedLicenseCount;
            this.commutedLicenseCount = commutedLicenseCount;
            this.commuterLicensesAvailableCount = commuterLicensesAvailableCount;
            standaloneAdded = isStandalone;
             // Exactly one flag starts true, so a fresh entry accepts counts only from the other
             // source.
             networkAdded = isStandalone == false;
        }

        public virtual string Name
        {
            get
            {
                string result = featureName;
                return result;
            }
        }

        public virtual string Version
        {
            get
            {
                string result = featureVersion;
                return result;
            }
        }

        public virtual int TotalLicenseCount
        {
            get
            {
                int result = totalLicenseCount;
                return result;
            }
        }

        public virtual int IssuedLicenseCount
        {
            get
            {
                int result = issuedLicenseCount;
                return result;
            }
        }

        public virtual int CommutedLicenseCount
        {
            get
            {
                int result = commutedLicenseCount;
                return result;
            }
        }

        public virtual int CommuterLicensesAvailableCount
        {
            get
            {
                int result = commuterLicensesAvailableCount;
                return result;
            }
        }

        public void AddCounts([MarshalAs(UnmanagedType.U1)] bool isStandalone, int total, int issued, int commuted, int commuterAvailable)
        {
            // A second set from a source that is already counted is ignored. Example: an entry
            // built from the local store with total 5 becomes 15 after AddCounts(false, 10, ...),
            // and a later AddCounts(true, 3, ...) leaves it at 15.
            if ((isStandalone && standaloneAdded) || (!isStandalone && networkAdded))
                return;
            totalLicenseCount += total;
            issuedLicenseCount += issued;
            commutedLicenseCount += commuted;
            commuterLicensesAvailableCount += commuterAvailable;
            if (isStandalone)
            {
                standaloneAdded = true;
            }
            else
            {
                networkAdded = true;
            }
        }
    }
}
