/*
 * Supplies the model database's shared helpers: timestamped logging, conversions of database
 * values and strings, conversions between paths and URLs, registry access and a few system
 * queries. URL handling is layered: CanonicalizeUrl normalises a URL, PathToUrl and UrlToPath both
 * pass through it, and ExpandMappedNetworkDrives builds on UrlToPath. Failures in file, drive and
 * registry access are caught, reported through LogError and turned into a default, an empty result
 * or the unchanged input. Until SetLogFile is called, every log line goes to the trace listeners.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.ModelDb
{
	/// <summary>
	/// The model database's helpers: URLs and paths, registry, logging and SQL date strings.
	/// Handed to the indexer and the eCat control as HelperInterface.
	/// </summary>
	[ComVisible(false)]
	public class Helpers : HelperInterface
	{
		/// <summary>
		/// The lock is static, so all Helpers instances in the process share it and their appends
		/// to the log never interleave.
		/// </summary>
		private static readonly object logLock = new object();
		private static readonly Regex urlScheme = new Regex("^[A-Za-z][A-Za-z0-9+.-]+:");
		/// <summary>
		/// Null until SetLogFile is called.
		/// </summary>
		private string logFile;

		public bool VerboseLogging { get; set; }

		public string[] VcmFileSearchPatterns
		{
			// A new array is built on each call, so a caller that changes it affects no one else.
			get { return new string[] { "*.vcm" }; }
		}

		public string[] AllFilesSearchPatterns
		{
			get { return new string[] { "*.*" }; }
		}

		public bool RunningIn64BitMode
		{
			// A pointer is 8 bytes only in a 64-bit process.
			get { return IntPtr.Size == 8; }
		}

		#region Logging

		/// <summary>
		/// Logs go to name.log in the given folder; until then to the trace listeners.
		/// </summary>
		public void SetLogFile(string name, string path)
		{
			// Only the path is stored; the folder is neither created nor checked here.
			logFile = Path.Combine(path, name + ".log");
		}

		public void LogWrite(string str)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + str;
			lock (logLock)
			{
				try
				{
					// If the append fails, for example because the folder is missing or the file
					// is locked, the exception is swallowed and the line falls through to Trace.
					if (logFile != null)
					{
						File.AppendAllText(logFile, line + Environment.NewLine);
						return;
					}
				}
				catch (Exception)
				{
				}
				System.Diagnostics.Trace.WriteLine(line);
			}
		}

		public void LogError(string msg, Exception ex, bool onlyVerbose)
		{
			// Messages marked onlyVerbose are dropped unless VerboseLogging is on; all other
			// messages are always written.
			if (!onlyVerbose || VerboseLogging)
			{
				// Concatenating the exception uses its ToString, so the type, message and stack
				// trace all go into the log line.
				LogWrite(msg + (ex == null ? "" : ": " + ex));
			}
		}

		public void LogError(string msg, Exception ex)
		{
			LogError(msg, ex, false);
		}

		public void LogError(Exception ex)
		{
			LogError("Error", ex, false);
		}

		public void LogError(string msg, bool onlyVerbose)
		{
			LogError(msg, null, onlyVerbose);
		}

		public void LogError(string msg)
		{
			LogError(msg, null, false);
		}

		#endregion

		#region Strings

		public string NullOrString(object obj)
		{
			// DBNull.Value from database rows is treated like null, so callers receive null rather
			// than an empty string.
			return obj == null || obj == DBNull.Value ? null : obj.ToString();
		}

		public string DefaultString(object obj, string def)
		{
			return NullOrString(obj) ?? def;
		}

		public string Truncate(string str, int length)
		{
			return str != null && str.Length > length ? str.Substring(0, length) : str;
		}

		public string Capitalize(string str)
		{
			return string.IsNullOrEmpty(str) ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);
		}

		/// <summary>
		/// "robot arm_type" gives "Robot Arm_type": words are split by spaces.
		/// </summary>
		public string CapitalizeWords(string str)
		{
			// Split(' ') keeps the empty entries between repeated spaces, and Capitalize returns
			// them unchanged, so the original spacing survives.
			return str == null ? null : string.Join(" ", Array.ConvertAll(str.Split(' '), Capitalize));
		}

		/// <summary>
		/// Decodes \xNN escapes (the bytes of UTF-8 text) in a component.dat line.
		/// </summary>
		public string UnescapeBackslashX(string str)
		{
			if (str == null || str.IndexOf("\\x", StringComparison.Ordinal) < 0)
			{
				return str;
			}
			// A run of consecutive escapes is replaced as one match, so a character encoded in
			// several UTF-8 bytes is decoded from all of its bytes together.
			return Regex.Replace(str, @"(\\x[0-9A-Fa-f]{2})+", m =>
			{
				// Each escape is four characters long; for example, a match of 8 characters gives
				// 2 bytes, whose hex digits start at offsets 2 and 6.
				byte[] bytes = new byte[m.Length / 4];
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = byte.Parse(m.Value.Substring(i * 4 + 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				}
				return Encoding.UTF8.GetString(bytes);
			});
		}

		public string GetSqlDateTimeString(DateTime date)
		{
			// The invariant culture keeps the separators and digits fixed, whatever the user's
			// locale.
			return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public string GetSqlDateString(DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		#endregion

		#region Urls and paths

		public bool IsUrl(string wannabeUrl)
		{
			return wannabeUrl != null && urlScheme.IsMatch(wannabeUrl);
		}

		public bool IsUrlRelative(string url)
		{
			// A Windows drive path such as "C:\x" is neither a URL nor starts with a slash, so it
			// counts as relative here.
			return url != null && !IsUrl(url) && !url.StartsWith("/") && !url.StartsWith("\\");
		}

		/// <summary>
		/// Backslashes become "/" and file URLs take the form file:///path; vcid: and ecat: URLs
		/// are kept as they are.
		/// </summary>
		public string CanonicalizeUrl(string url)
		{
			if (url == null)
			{
				return null;
			}
			url = url.Trim();
			// vcid: and ecat: URLs are returned trimmed only; their backslashes are not converted.
			if (url.StartsWith("vcid:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("ecat:", StringComparison.OrdinalIgnoreCase))
			{
				return url;
			}
			url = url.Replace('\\', '/');
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				url = "file:///" + Regex.Replace(url.Substring(5).TrimStart('/'), "//+", "/");
			}
			return url;
		}

		public string PathToUrl(string path)
		{
			return path == null ? null : CanonicalizeUrl("file:///" + path);
		}

		/// <summary>
		/// The local path of a file URL; null for other URLs.
		/// </summary>
		public string UrlToPath(string url)
		{
			url = CanonicalizeUrl(url);
			if (url == null || !url.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			string path = url.Substring(8);
			if (path.Length > 1 && path[1] == ':')
			{
				return path.Replace('/', '\\');
			}
			// A path without a drive letter is rebuilt as a UNC path on Windows ("srv/sh" gives
			// "\\srv\sh"), or as an absolute path where the separator is "/".
			return Path.DirectorySeparatorChar == '/' ? "/" + path : "\\\\" + path.Replace('/', '\\');
		}

		public string GetFileNameFromUrl(string url)
		{
			// When there is no slash, LastIndexOf gives -1, so the whole string is returned.
			return url == null ? null : url.Substring(url.Replace('\\', '/').LastIndexOf('/') + 1);
		}

		public string CombineUrls(string rootUrl, string relativeUrl)
		{
			return rootUrl.TrimEnd('/', '\\') + "/" + relativeUrl.Replace('\\', '/').TrimStart('/');
		}

		public string AppendQueryParameterToUrl(string url, string parameterName, string parameterValue)
		{
			// Only the value is escaped, and a null value becomes an empty one. Example: "u?a=1"
			// with the name b and the value "x y" gives "u?a=1&b=x%20y".
			return url + (url.Contains("?") ? "&" : "?") + parameterName + "=" + Uri.EscapeDataString(parameterValue ?? "");
		}

		/// <summary>
		/// A file URL on a mapped network drive is given as the drive's UNC URL (Windows only).
		/// </summary>
		public string ExpandMappedNetworkDrives(string url)
		{
			string path = UrlToPath(url);
			// Only drive-letter paths on Windows are candidates for expansion; everything else is
			// returned as it came.
			if (path == null || path.Length < 2 || path[1] != ':' || Path.DirectorySeparatorChar != '\\')
			{
				return url;
			}
			try
			{
				if (new DriveInfo(path.Substring(0, 1)).DriveType == DriveType.Network)
				{
					StringBuilder unc = new StringBuilder(512);
					int length = unc.Capacity;
					// The buffer length is passed in and out; a return of 0 means the drive's
					// remote name was written to unc.
					if (WNetGetConnection(path.Substring(0, 2), unc, ref length) == 0)
					{
						return "file:" + (unc.ToString() + path.Substring(2)).Replace('\\', '/');
					}
				}
			}
			catch (Exception e)
			{
				LogError("Helpers.ExpandMappedNetworkDrives", e);
			}
			return url;
		}

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

		public bool IsVcmFile(string fileName)
		{
			return HasExtension(fileName, ".vcm");
		}

		public bool IsVcpFile(string fileName)
		{
			return HasExtension(fileName, ".vcp");
		}

		private static bool HasExtension(string fileName, string extension)
		{
			// The comparison ignores case, so "a.VCM" counts as a VCM file.
			return fileName != null && fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// An existing directory, or a path without an extension (a deleted one can't be asked).
		/// </summary>
		public bool LooksLikeDirectory(string path)
		{
			// Example: a missing "C:\new" counts as a directory, while a missing "C:\a.txt" does
			// not.
			return Directory.Exists(path) || (!File.Exists(path) && Path.GetExtension(path).Length == 0);
		}

		public List<string> GetFiles(string directory, bool includeSubdirectories, string[] searchPatterns)
		{
			List<string> files = new List<string>();
			try
			{
				SearchOption option = includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
				foreach (string pattern in searchPatterns)
				{
					foreach (string file in Directory.GetFiles(directory, pattern.Trim(), option))
					{
						// Patterns can overlap, "*.*" and "*.vcm" for example, so each file is
						// added only once.
						if (!files.Contains(file))
						{
							files.Add(file);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Files collected before the failure are still returned, and the error is logged
				// only in verbose mode.
				LogError("Helpers.GetFiles " + directory, e, true);
			}
			return files;
		}

		#endregion

		#region Registry

		/// <summary>
		/// Opens a key named from its hive, e.g. HKEY_LOCAL_MACHINE\Software\TelveVo\3.4; null if
		/// it is missing.
		/// </summary>
		private static RegistryKey OpenKey(string keyName, bool create)
		{
			int slash = keyName.IndexOf('\\');
			string hive = (slash < 0 ? keyName : keyName.Substring(0, slash)).ToUpperInvariant();
			string sub = slash < 0 ? "" : keyName.Substring(slash + 1);
			// Any hive other than HKEY_CURRENT_USER or HKCU, whatever its name, opens under
			// LocalMachine.
			RegistryKey root = hive == "HKEY_CURRENT_USER" || hive == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
			return create ? root.CreateSubKey(sub) : root.OpenSubKey(sub);
		}

		public object ReadRegistyValue(string keyName, string valueName, string defaultValue)
		{
			try
			{
				using (RegistryKey key = OpenKey(keyName, false))
				{
					// Both a missing key and a missing value give defaultValue.
					return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
				}
			}
			catch (Exception e)
			{
				LogError("Helpers.ReadRegistyValue " + keyName + "\\" + valueName, e, true);
				return defaultValue;
			}
		}

		public bool WriteRegistyValue(string keyName, string valueName, string value)
		{
			try
			{
				using (RegistryKey key = OpenKey(keyName, true))
				{
					key.SetValue(valueName, value);
				}
				return true;
			}
			catch (Exception e)
			{
				// A failed write is logged even when verbose logging is off, and false is
				// returned.
				LogError("Helpers.WriteRegistyValue " + keyName + "\\" + valueName, e);
				return false;
			}
		}

		public string[] GetRegistryValueNames(string keyName)
		{
			return new List<string>(GetRegistryValues(keyName).Keys).ToArray();
		}

		/// <summary>
		/// The key's values by name as strings; empty when the key is missing.
		/// </summary>
		public Dictionary<string, string> GetRegistryValues(string keyName)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			try
			{
				using (RegistryKey key = OpenKey(keyName, false))
				{
					if (key != null)
					{
						foreach (string name in key.GetValueNames())
						{
							// Each value is stored as a string converted with the invariant
							// culture.
							values[name] = Convert.ToString(key.GetValue(name), CultureInfo.InvariantCulture);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogError("Helpers.GetRegistryValues " + keyName, e, true);
			}
			return values;
		}

		#endregion

		#region System

		public bool RunningVistaOrLater()
		{
			// Vista is Windows NT major version 6.
			return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
		}

		public bool InternetAvailable()
		{
			// This only checks that some network connection is up; no host is contacted.
			return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
		}

		/// <summary>
		/// Asks Windows (Vista or later) to restart the application with the command line after a
		/// crash or update; elsewhere nothing is done.
		/// </summary>
		public void RegisterApplicationForRestart(string restartCommandLine)
		{
			if (RunningVistaOrLater())
			{
				// The flags are 0, and the result is ignored.
				RegisterApplicationRestart(restartCommandLine, 0);
			}
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegisterApplicationRestart(string commandLine, int flags);

		#endregion
	}
}
