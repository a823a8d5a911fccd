using System;

namespace TelveVo.Licensor
{
	/// <summary>
	/// Instances are passed as the state for each worker item, to set that thread's locale.
	/// </summary>
	internal class I18n : IDisposable
	{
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

        private unsafe void Managed_Dispose()
		{
		}

		private uint locale;
	}
}
