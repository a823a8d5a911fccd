/*
 * COM-visible description of one installed license: feature, start and expiry, type, counts, lease
 * and renewal flags, and the product key data taken from the license note.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("D3E78FFC-9B03-4e62-93FF-AFE16C5FE5CE")]
	public interface ILicenseInfo
	{
		string FeatureName {get;}
		string FeatureVersion {get;}
		DateTime StartDate {get;}
		ExpirationType Expiration {get;}
		DateTime ExpirationDate {get;}
		TimeSpan ExpirationTimeLeft {get;}
		bool CanRequest {[return: MarshalAs(UnmanagedType.U1)] get;}
		bool IsCommuterCode {[return: MarshalAs(UnmanagedType.U1)] get;}
		bool IsNetworkLicense {[return: MarshalAs(UnmanagedType.U1)] get;}
		int LicenseCount {get;}

		LicenseType Type {get;}

		int CommuterCount {get;}
		int MaximumCheckOutTimeDays {get;}

		bool IsLeased {[return: MarshalAs(UnmanagedType.U1)] get;}
		int LeaseTimeDays {get;}

		bool IsRenewable {[return: MarshalAs(UnmanagedType.U1)] get;}

		string ProductKey {get;}
		string ProductName {get;}
		ExpirationType ProductKeyExpiration {get;}
		DateTime ProductKeyExpirationDate {get;}

		string LicenseHash {get;}

		/// <summary>
		/// Hidden from COM, so only .NET callers can issue remote commuter codes or remove the
		/// license from the server.
		/// </summary>
		[ComVisible(false)]
		string IssueRemoteCommuterCode(string targetMachineLockCode, int checkOutTimeDays);

		[ComVisible(false)]
		void RemoveFromServer();
	}
}
