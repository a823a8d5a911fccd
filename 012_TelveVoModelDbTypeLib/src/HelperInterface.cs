/*
 * Collects the utility services shared by database and watcher code: URL and path conversion, file
 * discovery by search pattern, registry reads and writes, logging, and small string helpers.
 * FileUpdateInterface hands one out through its HelperInterface property, so code holding the db
 * object reaches these services without a separate reference.
 */
#region Using directives.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{	
	[ComVisible(false)]
	public interface HelperInterface
	{
		void RegisterApplicationForRestart( string restartCommandLine );
		bool RunningVistaOrLater();
		string AppendQueryParameterToUrl(string url, string parameterName, string parameterValue);
		string NullOrString(Object obj);
		string Truncate(string str, int length);
		string CanonicalizeUrl(string url);
		string PathToUrl(string path);
		bool IsUrl(string wannabeUrl);
		string UrlToPath(string url);
		string GetFileNameFromUrl(string url);
		/// <summary>
		/// Search patterns come as an array, so VcmFileSearchPatterns or AllFilesSearchPatterns can
		/// be passed straight in.
		/// </summary>
		List<string> GetFiles( string directory, bool includeSubdirectories, string[] searchPatterns);
		bool RunningIn64BitMode { get; }
		string[] GetRegistryValueNames( string keyName ); 
		Dictionary<string, string> GetRegistryValues (string keyName);
		object ReadRegistyValue (string keyName, string valueName, string defaultValue);
		bool WriteRegistyValue (string keyName, string valueName, string value);
		void LogWrite(string str);
		string[] VcmFileSearchPatterns { get; }
		string[] AllFilesSearchPatterns { get; }
		bool IsVcmFile(string fileName);
		bool LooksLikeDirectory(string path);
		bool IsVcpFile(string fileName);
		bool IsUrlRelative(string url);
		string CombineUrls(string rootUrl, string relativeUrl);
		string DefaultString(object obj, string def);
		void SetLogFile(string name, string path);
		/// <summary>
		/// Six LogError overloads combine a message, an exception and an onlyVerbose flag in
		/// different ways.
		/// </summary>
		void LogError(string msg, Exception ex);
		void LogError(string msg, Exception ex, bool onlyVerbose);
		void LogError(Exception ex);
		bool VerboseLogging{ get; set; }
		bool InternetAvailable();
		void LogError(string msg, bool onlyVerbose);
		void LogError(string msg);
		string Capitalize(string str);		
	}
}
