/*
 * Reads and writes string values under HKEY_LOCAL_MACHINE through direct advapi32 calls, so the
 * caller can pick the 32-bit or 64-bit registry view. Each method builds an access mask, strips
 * the root prefix and opens the subkey. It then acts on the key and closes the handle before
 * returning.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TelveVo.Win32
{
	internal class Registry
	{
		const int KEY_QUERY_VALUE = 1;
		const int KEY_SET_VALUE = 2;
		const int KEY_CREATE_SUB_KEY = 4;
		const int KEY_ENUMERATE_SUB_KEYS = 8;
		const int KEY_NOTIFY = 16;
		const int KEY_CREATE_LINK = 32;
		const int KEY_WOW64_32KEY = 512;
		const int KEY_WOW64_64KEY = 256;
		const int KEY_WOW64_RES = 768;

		/// <summary>
		/// Read access allows querying values, listing subkeys and change notification. Write
		/// access allows setting values and creating subkeys.
		/// </summary>
		const int ReadKey = 0x20000 | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY;
		const int WriteKey = 0x20000 | KEY_SET_VALUE | KEY_CREATE_SUB_KEY;

		const int REG_SZ = 1;
		const uint HKEY_LOCAL_MACHINE = 0x80000002;


		[DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
		static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);


		[DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);


		[DllImport("advapi32.dll", EntryPoint = "RegSetValueExA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		static extern int RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, int Reserved, int dwType, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpData, int cbData);


		[DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
		static extern int RegCloseKey(IntPtr hKey);
			

		/// <summary>
		/// Only "HKEY_LOCAL_MACHINE\" paths are accepted, matched case-insensitively; others throw.
		/// defaultValue is returned when the key cannot be opened or the value cannot be read.
		/// </summary>
		public static string ReadKeyValue(string keyName, string valueName, string defaultValue, bool hive64)
		{
			string result = defaultValue;

			int subMask = ReadKey;

			System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
			// Major and minor version are joined as text and parsed with the en-US number format,
			// so '.' is the decimal separator under any current culture. For example, 6.1 exceeds
			// 5.0 and adds a view flag, while 5.0 opens the key with no view flag.
			double version = Double.Parse(System.Environment.OSVersion.Version.Major + "." + System.Environment.OSVersion.Version.Minor, ci.NumberFormat);
			if ( version > 5.0 )
			{
				if ( hive64 )
				{
					subMask |= KEY_WOW64_64KEY;
				}
				else
				{
					subMask |= KEY_WOW64_32KEY;
				}
			}

			UIntPtr root;
			string subKey;

			// The prefix test ignores case, so hkey_local_machine\Software\X yields the subkey
			// Software\X.
			if ( keyName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("HKEY_LOCAL_MACHINE\\") )
			{
				subKey = keyName.Substring("HKEY_LOCAL_MACHINE\\".Length);
				root = new UIntPtr(HKEY_LOCAL_MACHINE);
			}
			else
			{
				throw new Exception("Unsupported root key!");
			}

			int status;

			IntPtr subKeyHandle;
			status = RegOpenKeyEx(root, subKey, 0, subMask, out subKeyHandle);
			// A nonzero status means the key could not be opened, and the default is returned. The
			// handle is closed only on this path, since only here does it exist.
			if ( status == 0 )
			{
				uint keyType;
				StringBuilder keyValue = new StringBuilder(1024);
				uint keyValueLength = (uint)keyValue.Capacity;

				if (RegQueryValueEx(subKeyHandle, valueName, 0, out keyType, keyValue, ref keyValueLength) == 0)
				{
					result = keyValue.ToString();
				}

				RegCloseKey(subKeyHandle);
			}

			return result;
		}


		public static bool WriteKeyValue(string keyName, string valueName, string value, bool hive64)
		{	
			bool result = false;

			int subMask = WriteKey;

			System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
			double version = Double.Parse(System.Environment.OSVersion.Version.Major + "." + System.Environment.OSVersion.Version.Minor, ci.NumberFormat);
			if ( version > 5.0 )
			{
				if ( hive64 )
				{
					subMask |= KEY_WOW64_64KEY;
				}
				else
				{
					subMask |= KEY_WOW64_32KEY;
				}
			}

			UIntPtr root;
			string subKey;

			if ( keyName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("HKEY_LOCAL_MACHINE\\") )
			{
				subKey = keyName.Substring("HKEY_LOCAL_MACHINE\\".Length);
				root = new UIntPtr(HKEY_LOCAL_MACHINE);
			}
			else
			{
				throw new Exception ("Unsupported root key!");
			}

			int status;

			IntPtr subKeyHandle;
			status = RegOpenKeyEx(root, subKey, 0, subMask, out subKeyHandle);
			if ( status == 0 )
			{
				// This ANSI call writes REG_SZ, and the byte count is the length plus one for the
				// terminating null. A missing key is not created because RegOpenKeyEx only opens
				// keys, so false is returned.
				status = RegSetValueEx(subKeyHandle, ref valueName, 0, REG_SZ, ref value, value.Length+1);
				
				result = status == 0;

				RegCloseKey(subKeyHandle);
			}

			return result;
		}
	}
}
