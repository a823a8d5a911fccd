/*
 * COM-visible handle to a granted license: validity, feature name and version, an optional client
 * callback, a challenge-response Assert, and Release.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace TelveVo.Licensor
{
	[ComVisible(true)]
	[Guid("C6C7B2BA-0951-4e10-AB78-CB5F7F910045")]
	public interface ILicense
	{
		bool IsValid { [return: MarshalAs(UnmanagedType.U1)] get;}
		string FeatureName { get;}
		string FeatureVersion { get;}
		ILicenseClient Client { get; set;}
		void Assert(string challenge, ref string response);
		void Release();
	}
}
