/*
 * Collects per-feature license counts from the local store, a license server, or both, as chosen
 * by a LicenseLocations bit mask. DoRequest switches RequestHandler to each selected store in turn
 * and runs queryFeatures. queryFeatures walks the runtime's feature list and merges each row into
 * featureInfoMap, keyed by name, '$' and version. InfoObjects then returns the merged entries.
 */
using System.Collections.Generic;

namespace TelveVo.Licensor
{
    internal partial class GetFeatureInfoRequest : Request
    {
        private string featureName;
        private string featureVersion;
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

        protected override void DoRequest()
        {
            // A store is queried only when its bit is set and switching to it succeeds; errors
            // from the local query propagate out of DoRequest.
            if (((locations & LicenseLocations.LocalStore) != 0) && RequestHandler.TryUseInternalLicenseStore())
            {
                queryFeatures();
            }
            if (((locations & LicenseLocations.LicenseServer) != 0) && RequestHandler.TryUseNetworkLicenseStore())
            {
                // Only a LicenseServerException counts as the server being unreachable. It is
                // swallowed so the local results survive, while any other exception passes through
                // without updating the access status.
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

        /// <summary>
        /// The features found, one entry per feature name and version.
        /// </summary>
        public IFeatureInfo[] InfoObjects
        {
            get { return new List<IFeatureInfo>(featureInfoMap.Values).ToArray(); }
        }

        /// <summary>
        /// Adds the counts of the store in use (for the feature, or all) to featureInfoMap.
        /// </summary>
        private unsafe void queryFeatures()
        {
            feature_info_struct info;
            // Records which store is answering, so FeatureInfo can merge local and server counts
            // for the same feature.
            bool isStandalone = !RequestHandler.ContactsLicenseServer;
            uint status;

            // Indexes are tried from 0 upward until the runtime returns a nonzero status;
            // NoMoreEntries ends the walk normally.
            for (int index = 0; (status = Module1.VLSgetFeatureInfo(featureName, featureVersion, index, &info)) == 0; index++)
            {
                byte* p = (byte*)&info;
                // Name and version are read as null-terminated byte strings at fixed offsets in
                // the native struct. The four ints at offsets 148 to 160 are passed in
                // FeatureInfo's order: total, issued, commuted, commuter available.
                string name = new string((sbyte*)p + 4);
                string version = new string((sbyte*)p + 69);
                FeatureInfo entry;
                if (featureInfoMap.TryGetValue(name + '$' + version, out entry))
                    entry.AddCounts(isStandalone, *((int*)(p + 148)), *((int*)(p + 152)), *((int*)(p + 156)), *((int*)(p + 160)));
                else
                    featureInfoMap[name + '$' + version] = new FeatureInfo(isStandalone, name, version,
                        *((int*)(p + 148)), *((int*)(p + 152)), *((int*)(p + 156)), *((int*)(p + 160)));
            }
            // Any other status becomes an exception through ProcessError; rows already merged stay
            // in featureInfoMap.
            if (status != Module1.NoMoreEntries)
                ProcessError(status);
        }
    }
}
