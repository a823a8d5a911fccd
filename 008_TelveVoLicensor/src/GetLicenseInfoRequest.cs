/*
 * Gathers LicenseInfo objects from the local store, the license server or both, as the
 * LicenseLocations flags select, optionally narrowed to one feature or one product key. The
 * constructor chosen sets the filter. DoRequest switches the active store before each query, and
 * queryLicenses appends to one shared list, so GetLicenses returns local results before server
 * ones.
 */
using System.Collections.Generic;
using TelveVo.Licensor.Utility;
using System.Security.Cryptography;

namespace TelveVo.Licensor
{
	internal partial class GetLicenseInfoRequest : Request
	{
		private string featureName;
		private string featureVersion;
		private string productKey;
		private LicenseLocations locations;
		private List<ILicenseInfo> infoObjects;

		public GetLicenseInfoRequest(LicenseLocations locations, string featureName, string featureVersion)
			: base()
		{
			this.locations = locations;
			this.featureName = featureName;
			this.featureVersion = featureVersion;
			this.productKey = null;
			infoObjects = new List<ILicenseInfo>();
		}

		public GetLicenseInfoRequest(LicenseLocations locations, string productKey)
			: base()
		{
			this.locations = locations;
			this.featureName = null;
			this.featureVersion = null;
			// The key is normalised here with K30.FilterKey so queryLicenses can compare it with
			// each license's key filtered the same way.
			this.productKey = K30.FilterKey(productKey);
			infoObjects = new List<ILicenseInfo>();
		}

		public GetLicenseInfoRequest(LicenseLocations locations)
			: base()
		{
			this.locations = locations;
			this.featureName = null;
			this.featureVersion = null;
			this.productKey = null;
			infoObjects = new List<ILicenseInfo>();
		}

		public ILicenseInfo[] GetLicenses()
		{
			return infoObjects.ToArray();
		}

		protected override void DoRequest()
		{
			if (((locations & LicenseLocations.LocalStore) != 0) && (RequestHandler.TryUseInternalLicenseStore()))
			{
				queryLicenses();
			}

			// With both flags set (All), both stores are queried in turn.
			if (((locations & LicenseLocations.LicenseServer) != 0) && (RequestHandler.TryUseNetworkLicenseStore()))
			{
				bool success = true;

				// A server error is caught so the local results already collected are kept; it is
				// only recorded as the last network access status.
				try
				{
					queryLicenses();
				}
				catch (LicenseServerException)
				{
					success = false;
				}

				RequestHandler.SetLastNetworkAccessStatus(success);
			}
		}

		/// <summary>
		/// Adds the licenses of the store in use (for the feature, or all), each with its feature's
		/// record; with a product key, only the licenses issued for that key.
		/// </summary>
		private unsafe void queryLicenses()
		{
			license_info_struct info;
			feature_info_struct finfo;
			uint status;

			for (int index = 0; (status = Module1.VLSgetLicenseInfo(featureName, featureVersion, index, &info)) == 0; index++)
			{
				// Name and version come from each license record to look up that license's own
				// feature record, since featureName is null when all licenses are listed.
				string name = new string((sbyte*)&info + 4);
				string version = new string((sbyte*)&info + 69);
				ProcessError(Module1.VLSgetFeatureInfo(name, version, 0, &finfo));
				LicenseInfo licenseInfo = new LicenseInfo(&info, &finfo);
				if (productKey == null || K30.FilterKey(licenseInfo.ProductKey) == productKey)
					infoObjects.Add(licenseInfo);
			}
			if (status != Module1.NoMoreEntries)
				ProcessError(status);
		}
	}
}
