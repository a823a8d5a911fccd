using System;

namespace TelveVo.Licensor
{
	class UpdateLicenseRequest : Request
	{
		public UpdateLicenseRequest(uint handle)
		{
			bool success = false;

			// If the constructor fails, the base is disposed so that a half-built request does not
			// hold its resources.
			try
			{
				this.handle = handle;
				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		protected override unsafe void DoRequest()
		{
			UInt32 result;

            // Attempt to process a license check with the server.
            try
			{
				result = Module1.LSUpdate(handle, 0, 0, 0, null);
				// A result of zero means success. Any other result is passed to ProcessError.
				if (result != 0)
					ProcessError(result);
			}
			catch (LicenseServerException)
			{
				// Check for grace period expiry.
				if (RequestHandler.GracePeriodExpired())
					throw;
			}
		}

		private uint handle;
	}
}
