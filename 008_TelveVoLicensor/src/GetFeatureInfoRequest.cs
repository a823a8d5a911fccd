using System.Collections.Generic;

namespace TelveVo.Licensor
{
    internal partial class GetFeatureInfoRequest : Request
    {
        private string featureName;
        private string featureVersion;
        /// <summary>
        /// Keyed per feature so that local and network results merge into one FeatureInfo.
        /// </summary>
        private Dictionary<string, FeatureInfo> featureInfoMap;
        private LicenseLocations locations;

        public GetFeatureInfoRequest(LicenseLocations locations, string featureName, string featureVersion)
        {

            bool fullyConstructed = false;
            try
            {
                this.featureName = featureName;
                this.featureVersion = featureVersion;
                featureInfoMap = new Dictionary<string, FeatureInfo>();
                this.locations = locations;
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

        public GetFeatureInfoRequest(LicenseLocations locations)
        {
            bool fullyConstructed = false;
            try
            {
                featureName = null;
                featureVersion = null;
                featureInfoMap = new Dictionary<string, FeatureInfo>();
                this.locations = locations;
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
        /// Local store is queried first, then the server. A server failure is recorded as an access
        /// status instead of thrown, but local errors still propagate.
        /// </summary>
        protected override void DoRequest()
        {
            if (((locations & LicenseLocations.LocalStore) != 0) && RequestHandler.TryUseInternalLicenseStore())
            {
                queryFeatures();
            }
            if (((locations & LicenseLocations.LicenseServer) != 0) && RequestHandler.TryUseNetworkLicenseStore())
            {
                bool isAccessible = true;
                try
                {
                    queryFeatures();
                }
                 catch (LicenseServerException)
                {
                    isAccessible = false;
                }
                RequestHandler.SetLastNetworkAccessStatus(isAccessible);
            }
        }
    }
}
