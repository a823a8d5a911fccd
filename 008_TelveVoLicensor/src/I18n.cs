/*
 * Moves a culture from one thread to another and maps message ids to English text. The constructor
 * records the creating thread's culture id, and SetLocale later applies it as both culture and UI
 * culture on whichever thread calls it, so the id must be captured on the thread whose language
 * should win. The static table is shared by all callers and is read-only after type
 * initialization. GetString looks an id up there, so callers can pass either a raw number or a
 * TextID value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace TelveVo.Licensor
{
	internal class I18n : IDisposable
	{
		/// <summary>
		/// Captures the calling thread's culture, to be set on the worker thread by SetLocale.
		/// </summary>
		public I18n()
		{
			// Only the numeric culture id is kept, not the CultureInfo object.
			locale = (uint)Thread.CurrentThread.CurrentCulture.LCID;
		}

		/// <summary>
		/// Sets the captured culture on the current thread.
		/// </summary>
		public void SetLocale()
		{
			// GetCultureInfo turns the stored id back into a culture; an id that no longer names a
			// known culture makes this call throw.
			CultureInfo culture = CultureInfo.GetCultureInfo((int)locale);
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
		}

		/// <summary>
		/// The text of a message id; an unknown id gives the id itself.
		/// </summary>
		public static string GetString(uint id)
		{
			string text;
			// Formatting with the invariant culture keeps the fallback text the same on every
			// thread; for example, an id of 999 that is not in the table yields "999".
			return strings.TryGetValue(id, out text) ? text : id.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetString(TextID id)
		{
			return GetString((uint)id);
		}

		/// <summary>
		/// The collection initializer adds each entry in turn, so two entries that cast to the same
		/// uint would make type initialization fail. Entries containing {0} are returned as
		/// templates, so the caller must fill in the status value with String.Format.
		/// </summary>
		private static readonly Dictionary<uint, string> strings = new Dictionary<uint, string>
		{
			{ 101, "The license has expired." },
			{ 110, "The license code is not valid." },
			{ 113, "The license is already in use." },
			{ 118, "Only a commuter license can be checked out." },
			{ 122, "A licensing error occurred." },
			{ 123, "The licensing system failed." },
			{ 124, "The license server could not be used." },
			{ 125, "The license is not valid." },
			{ 126, "The license does not support this operation." },
			{ 128, "Only a commuter code can be checked in." },
			{ 129, "Only a commuter code can be cleaned up." },
			{ 132, "The license has been released." },
			{ 136, "No commuter licenses are available." },
			{ (uint)I18nId.LicenseRequestComponentInvalidOperation, "The licensor is not initialized." },
			{ (uint)I18nId.LicensorDecodeLicenseError, "The license string could not be decoded or verified." },
			{ (uint)TextID.Err110LicenseInUse, "The license is already in use." },
			{ (uint)TextID.Err124NotSupported, "The license does not support this operation." },
			{ (uint)TextID.Err125CommuterTicketInUse, "The commuter ticket is in use." },
			{ (uint)TextID.Err13TrialPeriodExpired, "The trial period has expired." },
			{ (uint)TextID.Err18InvalidLicense, "No valid license was found for the feature." },
			{ (uint)TextID.Err197LSBadPassThroughData, "The license server received bad data." },
			{ (uint)TextID.Err1InvalidLicense, "The license is not valid." },
			{ (uint)TextID.Err3355447302LSWrongFlagFile, "The license flag file is wrong." },
			{ (uint)TextID.Err3355447304LSQuotaExceeded, "The license server quota is exceeded." },
			{ (uint)TextID.Err36InvalidBufferSize, "The license buffer size is not valid." },
			{ (uint)TextID.Err37InvalidExpirationDate, "The license expiration date is not valid." },
			{ (uint)TextID.Err3PermInvalid, "The license server permission is not valid." },
			{ (uint)TextID.Err4096InvalidLicense, "The license is not valid for this machine." },
			{ (uint)TextID.Err5PermFilled, "All licenses of the feature are in use." },
			{ (uint)TextID.ErrorsCodeError, "The license code is not valid." },
			{ (uint)TextID.ErrorsInvalidLicense, "The license is not valid (status {0})." },
			{ (uint)TextID.ErrorsLicenseExpired, "The license has expired." },
			{ (uint)TextID.ErrorsLicenseServer, "The license server reported an error (status {0})." },
			{ (uint)TextID.ErrorsUnknown, "Unknown licensing error (status {0})." }
		};

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Managed_Dispose();
			}
		}

        /// <summary>
        /// Dispose(true) runs the managed cleanup, and suppressing finalization afterwards keeps
        /// the object off the finalizer queue.
        /// </summary>
        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        private unsafe void Managed_Dispose()
		{
		}

		/// <summary>
		/// Culture id captured by the constructor and applied by SetLocale.
		/// </summary>
		private uint locale;
	}
}
