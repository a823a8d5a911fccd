using System;

namespace TelveVo.Licensor
{
	/// <summary>
	/// ExpirationDate is null when the entry has no end date.
	/// </summary>
	internal struct LicenseEntry : IComparable
	{
		public string LicenseString;
		public string DecodedString;
		public string HashCode;
		public DateTime? ExpirationDate;

		public bool IsExclusive;

		/// <summary>
		/// Orders entries by their licence string, so the same licence is found and stored once.
		/// </summary>
		public int CompareTo(object obj)
		{
			return string.CompareOrdinal(LicenseString, ((LicenseEntry)obj).LicenseString);
		}
	}
}
