/*
 * Declares a COM-visible contract that resolves between vcid strings and model URLs and records
 * the vcids a model requires. It also converts between absolute URLs and a path name plus relative
 * path, and lists the remote and local path names.
 */
#region Using directives.

using System;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region ResolutionInterface

	[ComVisible(true)]
	[Guid("F1AD7D3E-DCB8-4e2b-BCB9-EBE52DFC13A7")]
	public interface ResolutionInterface 
	{
		string GetUrl(string vcid);
		string GetVcid(string url);
		void InformModelDependencies(string modelUrl, string[] requiredModelVcids, bool clearPreviousDependencies);

		string GetAbsoluteUrl(string pathName, string relativePath);
		string[] GetRelativeUrl(string absoluteUrl);
		string[] ListRemotePathNames();
		string[] ListLocalPathNames();
		void Dispose();
	}

	#endregion
}
