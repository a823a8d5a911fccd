/*
 * Collects, for one feature, the clients holding it and the feature's commuted license count;
 * LicenseInfo runs it lazily to fill its Clients and CommuterCount.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace TelveVo.Licensor
{
	internal class GetClientsRequest : Request
	{
		private ILicenseInfo licenseInfo;
		private IClientInfo[] clients;
		private int commutedLicenses;

		public GetClientsRequest(ILicenseInfo licenseInfo)
			: base()
		{
			this.licenseInfo = licenseInfo;
		}

		public IClientInfo[] Clients
		{
			get { return clients; }
		}

		public int CommutedLicenses
		{
			get { return commutedLicenses; }
		}

		/// <summary>
		/// Lists the clients holding the license, and the feature's commuted license count.
		/// </summary>
		protected override unsafe void DoRequest()
		{
			List<IClientInfo> list = new List<IClientInfo>();
			client_info_struct info;
			feature_info_struct finfo;
			uint status;

			// Network licenses are queried on the server when it can be used; any other license,
			// or an unusable server, falls back to the local store.
			if (!licenseInfo.IsNetworkLicense || !RequestHandler.TryUseNetworkLicenseStore())
				RequestHandler.TryUseInternalLicenseStore();
			for (int index = 0; (status = Module1.VLSgetClientInfo(licenseInfo.FeatureName,
				licenseInfo.FeatureVersion, index, &info)) == 0; index++)
			{
				list.Add(new ClientInfo(licenseInfo, &info));
			}
			// The loop stops on the first nonzero status; only the end-of-list status is normal,
			// and every other status is reported.
			if (status != Module1.NoMoreEntries)
				ProcessError(status);
			status = Module1.VLSgetFeatureInfo(licenseInfo.FeatureName, licenseInfo.FeatureVersion, 0, &finfo);
			// When the feature lookup finds no entry, commutedLicenses keeps its default of 0.
			if (status != Module1.NoMoreEntries)
			{
				ProcessError(status);
				commutedLicenses = *((int*)((byte*)&finfo + 156));
			}
			clients = list.ToArray();
		}
	}
}
