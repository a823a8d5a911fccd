/*
 * Defines the product version value passed between database and watcher code, laid out
 * sequentially with a fixed GUID for COM. Consts reads its major and minor numbers to name the
 * watcher IPC endpoints.
 */
namespace TelveVo.ModelDb.TypeLib
{
	using System;
	using System.Runtime.InteropServices;

	[Guid("E0180E5F-197A-40f5-98F4-E3398A3AD4A1"), StructLayout(LayoutKind.Sequential)]
	public struct ProductVersion
	{
		public ProductVersion( int majorVersion, int minorVersion, int buildVersion, string marketingVersion, string productFamily, string language, string productKey )
		{
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;			
			BuildVersion = buildVersion;
			MarketingVersion = marketingVersion;
			ProductFamily = productFamily;
			Language = language;
			ProductKey = productKey;			
		}

		public int MajorVersion;
		public int MinorVersion;		
		public int BuildVersion;
		public string MarketingVersion;
		public string ProductFamily;
		public string Language;
		public string ProductKey;

		public string InternalVersion
		{
			get
			{
				// For major 3 and minor 1 this gives "3.1".
				return MajorVersion + "." + MinorVersion;
			}
		}		

		[ComVisible( false )]
		public static int GetCombinedVersion(int versionMajor, int versionMinor)
		{
			// For 3 and 1 this gives 30001; the ordering holds only while the minor number stays
			// below 10000.
			return versionMajor * 10000 + versionMinor;
		}
	}
}
