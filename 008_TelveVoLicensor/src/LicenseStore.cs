/*
 * Public entry point to the licensing layer. Most operations build a Request subclass, pass it to
 * RequestHandler.ExecuteRequest and then read the result back from that request object. Server
 * status, the server settings getters, client revocation, suspend and resume call RequestHandler
 * directly instead.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
    internal class LicenseStore : ILicenseStore, IDisposable
    {
        internal LicenseStore()
        {
        }

        #region ILicenseStore Members

        /// <summary>
        /// Each query returns whatever array its request collected; LicenseLocations selects the
        /// local store, the license server, or both.
        /// </summary>
        public virtual ILicenseInfo[] GetLicensesForFeature(LicenseLocations locations, string featureName, string featureVersion)
        {
            GetLicenseInfoRequest request = null;

            request = new GetLicenseInfoRequest(locations, featureName, featureVersion);
            RequestHandler.ExecuteRequest(request);
            ILicenseInfo[] result = request.GetLicenses();
            return result;
        }

        public virtual ILicenseInfo[] GetLicensesForProductKey(LicenseLocations locations, string keyString)
        {
            GetLicenseInfoRequest request = null;

            request = new GetLicenseInfoRequest(locations, keyString);
            RequestHandler.ExecuteRequest(request);
            ILicenseInfo[] result = request.GetLicenses();
            return result;
        }

        public virtual ILicenseInfo[] GetAllLicenses(LicenseLocations locations)
        {
            GetLicenseInfoRequest request = null;

            request = new GetLicenseInfoRequest(locations);
            RequestHandler.ExecuteRequest(request);
            ILicenseInfo[] result = request.GetLicenses();
            return result;
        }

        public virtual NetworkServerStatus ServerStatus
        {
            get
            {
                NetworkServerStatus result = RequestHandler.GetServerStatus();
                return result;
            }
        }

        public virtual IServerInfo GetServerInfo()
        {
            GetServerInfoRequest request = null;

            request = new GetServerInfoRequest();
            RequestHandler.ExecuteRequest(request);
            IServerInfo result = request.ServerInfo;
            return result;
        }

        public virtual IFeatureInfo GetInfoForFeature(LicenseLocations locations, string featureName, string featureVersion)
        {
            GetFeatureInfoRequest request = null;

            request = new GetFeatureInfoRequest(locations, featureName, featureVersion);
            RequestHandler.ExecuteRequest(request);
            // Returns the first merged entry. If the request found no feature, the array is empty
            // and this indexing throws IndexOutOfRangeException.
            IFeatureInfo result = request.InfoObjects[0];
            return result;
        }

        public virtual IFeatureInfo[] GetInfoForAllFeatures(LicenseLocations locations)
        {
            GetFeatureInfoRequest request = null;

            request = new GetFeatureInfoRequest(locations);
            RequestHandler.ExecuteRequest(request);
            IFeatureInfo[] result = request.InfoObjects;
            return result;
        }

        public virtual void AddLicense(string license)
        {
            AddLicenseRequest request = null;

            // Decoding, verification and the store update all happen in
            // AddLicenseRequest.InstallLicense; this method only hands the request to the handler.
            request = new AddLicenseRequest(license);
            RequestHandler.ExecuteRequest(request);
        }

        public virtual void AddCommuterLicense(string commuterLicense)
        {
            AddCommuterLicenseRequest request = null;

            request = new AddCommuterLicenseRequest(commuterLicense);
            RequestHandler.ExecuteRequest(request);
        }


        [return:MarshalAs(UnmanagedType.U1)]
        public virtual bool QueryRevokeFeature(string featureName, string featureVersion)
        {
            // This method and the two notifications below call RequestHandler's
            // client-deactivation methods directly and build no request object.
            bool result = RequestHandler.QueryClientDeactivateLicense(featureName, featureVersion);
              return result;
        }

        public virtual void NotifyRevokeFeature(string featureName, string featureVersion)
        {
              RequestHandler.DeactivateClientLicense(featureName, featureVersion);
        }

        public virtual void NotifyFeatureRevoked(string featureName, string featureVersion)
        {
            RequestHandler.NotifyClientLicenseDeactivated(featureName, featureVersion);
        }

        public virtual string RevokeByPermission(string permissionTicket, string affectedFeatures)
        {
            RevokeByPermissionRequest request = null;

            request = new RevokeByPermissionRequest(permissionTicket, affectedFeatures);
            RequestHandler.ExecuteRequest(request);
            // The ticket comes from the request's field, which the native revoke call fills
            // through its out parameter.
            string result = request.GetRevocationTicket();
            return result;
        }

        public virtual string RevokeByFeature(string featureName, string featureVersion, int count, string revocationPassword)
        {
            RevokeByFeatureRequest request = null;

            request = new RevokeByFeatureRequest(featureName, featureVersion, count, revocationPassword);
            RequestHandler.ExecuteRequest(request);
            string result = request.GetRevocationTicket();
            return result;
        }

        public virtual int PersistLicenses()
        {
            PersistLicensesRequest request = null;
            request = new PersistLicensesRequest();
            RequestHandler.ExecuteRequest(request);
            // LicensesPersisted is filled inside DoRequest, so it is 0 if the request never ran.
            int result = request.LicensesPersisted;
            return result;
        }

        public virtual void PersistDefaultSettings()
        {
            PersistDefaultSettingsRequest request = null;
            request = new PersistDefaultSettingsRequest();
            RequestHandler.ExecuteRequest(request);
        }

        public virtual void SetNetworkServer([MarshalAs(UnmanagedType.U1)] bool useNetworkServer, string serverHost, int serverPort)
        {
            SetNetworkServerRequest request = null;

            // The getters below read the handler's properties rather than caching the arguments
            // passed here.
            request = new SetNetworkServerRequest(useNetworkServer, serverHost, serverPort);
            RequestHandler.ExecuteRequest(request);
        }

        public virtual bool UseNetworkServer
        {
            [return:MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = RequestHandler.UseLicenseServer;
                return result;
            }
        }

        public virtual string NetworkServerHost
        {
            get
            {
                string result = RequestHandler.LicenseServerHost;
                return result;
            }
        }

        public virtual int NetworkServerPort
        {
            get
            {
                int result = RequestHandler.LicenseServerPort;
                return result;
            }
        }

        public virtual void RemoveLicensesForKey(string productKey)
        {
            ILicenseInfo[] licenses = null;
            ILicenseInfo info = null;
            // Only LocalStore is searched, so licenses held on a license server are not looked at.
            licenses = GetLicensesForProductKey(LicenseLocations.LocalStore, productKey);
            foreach (ILicenseInfo current in licenses)
            {
                info = current;
                // Each license is removed by its hash together with a "name$version" key, the same
                // format GetFeatureInfoRequest uses for its map. A key that matches no license
                // removes nothing.
                RequestHandler.RemoveLicenseCode(info.LicenseHash, info.FeatureName + "$" + info.FeatureVersion);
            }
        }

        public void SuspendLicense(string featureName, string featureVersion)
        {
            // Suspend and resume call RequestHandler directly, without a request object.
            RequestHandler.SuspendClientLicense(featureName, featureVersion);
        }

        public void ResumeLicense(string featureName, string featureVersion)
        {
            RequestHandler.ResumeClientLicense(featureName, featureVersion);
        }


        #endregion

        #region IDisposable Members
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // handle disposing of managed resources
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
