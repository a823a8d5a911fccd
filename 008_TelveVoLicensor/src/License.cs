/*
 * Represents one acquired license feature, identified by a native handle and tied to the static
 * request handler. Construction registers the feature's client, which starts out null, under the
 * feature name and version. Assert sends an update for the handle and answers an optional
 * challenge, while Release sends a release and clears the handle. Dispose releases a license that
 * is still valid, then unregisters the client.
 */
using System;

namespace TelveVo.Licensor
{
    internal class License : ILicense, IDisposable
	{
		internal License(Licensor licensor, uint handle, String featureName,
			String featureVersion)
		{
			this.licensor = licensor;
			this.handle = handle;
			this.featureName = featureName;
			this.featureVersion = featureVersion;
			this.isValid = true;
			this.client = null;

			// A null client is counted per feature, so the matching unregistration in
			// Managed_Dispose decrements that count.
			RequestHandler.RegisterClient(featureName, featureVersion, client);
		}

		private unsafe void Managed_Dispose()
		{
			if (isValid)
				Release();
			RequestHandler.UnregisterClient(featureName, featureVersion, client);
			client = null;
		}


		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Managed_Dispose();
			}
		}

        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Properties

		public virtual bool IsValid { get { return isValid; } }

		public virtual string FeatureName { get { return featureName; } }

		public virtual string FeatureVersion { get { return featureVersion; } }

		#endregion

		#region Methods

		public virtual void Assert(String challenge, ref String response)
		{
			UpdateLicenseRequest request = null;

			if (!isValid)
				throw new System.InvalidOperationException(I18n.GetString(132));

			// The response is emptied first, so it stays empty if the update request throws.
			response = "";

			request = new UpdateLicenseRequest(handle);
			RequestHandler.ExecuteRequest(request);

			// Handle challenges (if applicable)
			if (challenge != null)
				response = Licensor.HandleChallenge(challenge);
		}

		public virtual ILicenseClient Client
		{
			get 
			{ 
				return client;
			}
			set
			{
				// The old client is unregistered before the new one is registered, which keeps the
				// per-feature registrations balanced when the client is replaced.
				RequestHandler.UnregisterClient(featureName, featureVersion, client);
				client = value;
				RequestHandler.RegisterClient(featureName, featureVersion, client);
			}
		}

		public virtual void Release()
		{
			RequestHandler.ExecuteRequest(new ReleaseLicenseRequest(handle));
			// After release the handle is zeroed and the license is marked invalid, so Assert then
			// throws with message 132.
			this.handle = 0;
			this.isValid = false;
		}

		#endregion

		private Licensor licensor;
		private uint handle;
		private bool isValid;
		private string featureName;
		private string featureVersion;
		private ILicenseClient client;
	}
}
