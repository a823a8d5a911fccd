using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace TelveVo.Win32
{
    /// <summary>
    /// Reads registry strings through advapi32 directly so the 32-bit or 64-bit view can be chosen
    /// explicitly.
    /// </summary>
    class Registry
    {
        // Registry storage params
        const int KEY_QUERY_VALUE = 0x0001;
        const int KEY_SET_VALUE = 0x0002;
        const int KEY_CREATE_SUB_KEY = 0x0004;
        const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
        const int KEY_NOTIFY = 0x0010;
        const int KEY_CREATE_LINK = 0x0020;
        const int KEY_WOW64_32KEY = 0x0200;
        const int KEY_WOW64_64KEY = 0x0100;
        const int KEY_WOW64_RES = 0x0300;
        /// <summary>
        /// 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019, the same value as the Win32 KEY_READ right.
        /// </summary>
        const int ReadKey = 0x20000 | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY;
        const int WriteKey = 0x20000 | KEY_SET_VALUE | KEY_CREATE_SUB_KEY;
        const int REG_SZ = 1;

        /// <summary>
        /// Predefined root handle value. It is passed as an unsigned pointer and is never closed.
        /// </summary>
        const uint HKEY_LOCAL_MACHINE = 0x80000002;

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKey(IntPtr hKey);


        /// <summary>
        /// Read a value of a key in the Windows Registry.
        /// </summary>
        /// <param name="keyName">The name of registry key (including the root key).</param>
        /// <param name="valueName">The name of a value of the key.</param>
        /// <param name="defaultValue">The value returned if the keyValue does not exist.</param>
        /// <param name="hive64">The hive is 64bit. Only actual for Windows versions later than 5.0</param>
        public static string ReadKeyValue(string keyName, string valueName, string defaultValue, bool hive64)
        {
            // Return value
            string retValue = defaultValue;

            int returnCode;
            UIntPtr hkey;
            IntPtr hresult;
            string subKey;
            int opt = ReadKey;

            // Culture
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");

            // Check for Windows version
            if (double.Parse(Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor, culture.NumberFormat) > 5.0)
            {
                // Check for 64bit
                if (hive64)
                {
                    // The WOW64 view flags are added only when the OS version is above 5.0. For
                    // example, "6.1" is parsed with en-US so the decimal separator is a dot in any
                    // UI culture.
                    opt |= KEY_WOW64_64KEY;
                }
                else
                {
                    opt |= KEY_WOW64_32KEY;
                }
            }

            // Resolve root key
            if (keyName.ToUpper(CultureInfo.InvariantCulture).StartsWith("HKEY_LOCAL_MACHINE\\"))
            {
                // Only HKLM is accepted, and the prefix match ignores case. For example,
                // "hkey_local_machine\Software\X" gives the subKey "Software\X".
                subKey = keyName.Substring("HKEY_LOCAL_MACHINE\\".Length);
                hkey = new System.UIntPtr(HKEY_LOCAL_MACHINE);
            }
            else
            {
                throw new Exception("Unsupported root key!");
            }

            // Any nonzero result, such as a missing key or denied access, leaves the default value
            // in place.
            returnCode = RegOpenKeyEx(hkey, subKey, 0, opt, out hresult);

            // Check return value
            if (returnCode == 0)
            {
                uint lpType;
                var lpData = new StringBuilder(1024);
                // Passed by reference: it goes in as the buffer size and the API writes back the
                // size of the data.
                uint lpcbData = (uint)lpData.Capacity;
                // A failed query, including data too large for the buffer, also keeps the default
                // value.
                if (RegQueryValueEx(hresult, valueName, 0, out lpType, lpData, ref lpcbData) == 0)
                {
                    retValue = lpData.ToString();
                }
                // Closed only after a successful open, because hresult is not a valid handle
                // otherwise.
                RegCloseKey(hresult);
            }

            // Returns the default value if the value doesn't exist
            return retValue;
        }
    }
}
