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
	}
}
