using System;
using System.Runtime.InteropServices;
using System.IO;

namespace TelveVo.Licensor
{
    /// <summary>
    /// Represents available errors from lsinit
    /// </summary>
    [Flags]
    public enum LsStatusCode : uint
    {
        /// <summary>
        /// Success
        /// </summary>
        ERR_KEY_INFO_SUCCESS = 0,
        /// <summary>
        /// Invalid input.
        /// </summary>
        ERR_INVALID_INPUT = 1,
        /// <summary>
        /// Adding the feature info to the machine failed.
        /// </summary>
        ERR_INIT_LIB_FAIL = 2,
        /// <summary>
        /// The feature already exists on the machine
        /// </summary>
        ERR_INIT_INFO_EXISTS = 8,
        /// <summary>
        /// Failed to set the security permission to the registry.
        /// </summary>
        ERR_INIT_SEC_FAIL = 16,
        /// <summary>
        /// Failed to create the registry key.
        /// </summary>
        ERR_INIT_KEY_FAIL = 32,
        /// <summary>
        /// Modifying the registry key security permission failed.
        /// </summary>
        ERR_INIT_KEY_SEC_FAIL = 64,
        /// <summary>
        /// Opening the registry key failed.
        /// </summary>
        ERR_INIT_OPEN_KEY_FAIL = 128,
        /// <summary>
        /// Setting the registry value failed.
        /// </summary>
        ERR_INIT_SET_VALUE_FAIL = 256,
        /// <summary>
        /// Querying the registry value failed.
        /// </summary>
        ERR_INIT_QUERY_FAIL = 512,
        /// <summary>
        /// Accessing the license file failed.
        /// </summary>
        ERR_INIT_FILE_FAIL = 1024,
        /// <summary>
        /// Opening the license file failed.
        /// </summary>
        ERR_INIT_FILE_OPEN_FAIL = 2048,
        /// <summary>
        /// Writing to the license file failed.
        /// </summary>
        ERR_INIT_FILE_WRITE_FAIL = 4096,
        /// <summary>
        /// Setting the file security permission failed.
        /// </summary>
        ERR_INIT_FILE_SEC_FAIL = 8192,
        /// <summary>
        /// An exception has occurred.
        /// </summary>
        ERR_EXCEPTION_OCCURRED = 16384,
        /// <summary>
        /// The feature already exists in license file.
        /// </summary>
        ERR_INIT_FILE_INFO_EXISTS = 32768,
        /// <summary>
        /// An unspecified error occurred.
        /// </summary>
        ERR_INTERNAL_FAIL = 65536,
        /// <summary>
        /// The process does not have permissions to write to the registry key. Please start the vendor updater with elevated rights to write to the registry.
        /// </summary>
        ERR_INSUFFICIENT_PERMISSIONS = 131072,
        /// <summary>
        /// A valid SafeNet product has been detected on the machine. Please remove that license before adding the vendor update.
        /// </summary>
        ERR_TAMPER_DETECTED = 262144,
        /// <summary>
        /// The process has failed to initialize/get the ECF License File path.
        /// </summary>
        ERR_INIT_PATH_FAILED = 0x80000,
        /// <summary>
        /// The process has failed to read license file.
        /// </summary>
        ERR_INIT_FILE_READ_FAIL = 0x100000,
        /// <summary>
        /// The process has failed to allocate required resources.
        /// </summary>
        ERR_NORESOURCES = 0x200000,
        /// <summary>
        /// Failed to obtain lock.
        /// </summary>
        ERR_LOCK_ERROR = 0x400000,
        /// <summary>
        /// Product configuration file error.
        /// </summary>
        ERR_INIT_CONFIG_FAIL = 0x800000,

        /// <summary>
        /// Time tamper
        /// </summary>
        ERR_TIME_TAMPER_INIT_FAIL = 0x10000000,
        /// <summary>
        /// Commuter error
        /// </summary>
        ERR_COMMUTER_PRS_INIT_FAIL = 0x20000000,
        /// <summary>
        /// Grace period error
        /// </summary>
        ERR_GRACE_PRS_INIT_FAIL = 0x40000000,
        /// <summary>
        /// Trial license error
        /// </summary>
        ERR_TRIAL_INIT_FAIL = 0x80000000
    }

    /// <summary>
    /// Class that dynamically loads the internal, unmanaged lsinit DLL and provides access to
    /// some of its methods to initialize SafeNet features statically
    /// </summary>
    internal class Lsinit
    {
        /// <summary>
        /// Loads a library by full path at run time, so the bitness-specific lsinit DLL can be
        /// picked after the process bitness is known instead of being fixed by a static DllImport.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string dllName);

        /// <summary>
        /// Pairs with LoadLibrary; each successful load must be matched by exactly one free, or the
        /// module stays mapped for the life of the installer process.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// Export names are plain byte strings, so the name is passed as ANSI rather than Unicode.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        /// <summary>
        /// The native entry point takes three narrow C strings, and its result is read directly as
        /// the flag enum. Any mismatch with the native signature corrupts the call stack rather
        /// than raising a managed error.
        /// </summary>
        private delegate LsStatusCode InitStandaloneSystemDelegate([MarshalAs(UnmanagedType.LPStr)] string GUID,
            [MarshalAs(UnmanagedType.LPStr)] string featureName, [MarshalAs(UnmanagedType.LPStr)] string featureVersion);

        /// <summary>
        /// Loads, calls and unloads the native library on every call, so each feature pays a full
        /// load and no handle outlives the call.
        /// </summary>
        public static LsStatusCode InitStandaloneSystem(string GUID, string featureName, string featureVersion)
        {
            // Get the executing assembly
            var calling = System.Reflection.Assembly.GetExecutingAssembly();
            // Create a Uri that represents the location the DLL has been loaded from
            var uri = new Uri(calling.CodeBase);
            // Get the directory the DLL has been loaded from
            var dir = Path.GetDirectoryName(uri.LocalPath);

            // App bitness to determine lsinit bitness to use
            string libpath;
            // A 32-bit process can only load a 32-bit DLL and a 64-bit process only a 64-bit one,
            // so the file is chosen by pointer size. For example, IntPtr.Size of 8 selects
            // lsinit64.dll from the same folder as this assembly.
            if (IntPtr.Size == 4)
                libpath = dir + @"\lsinit32.dll";
            else if (IntPtr.Size == 8)
                libpath = dir + @"\lsinit64.dll";
            else
                throw new NotSupportedException("Please run this DLL in either 32-bit or 64-bit mode.");

            // The result is checked inside the try block so the finally always runs; FreeLibrary
            // then gets a zero handle when loading failed.
            var m = LoadLibrary(libpath); // Load the DLL
            // Stays success only if the native call returns; any exception before that propagates
            // instead of returning this default.
            var status = LsStatusCode.ERR_KEY_INFO_SUCCESS; // Default to success
            try
            {
                // LoadLibrary reports failure with a null handle rather than an exception, so it
                // is turned into one here.
                if (m == IntPtr.Zero)
                    throw new DllNotFoundException(String.Format("{0} not found.", libpath));

                // A zero pointer is not checked here, so a missing export only fails when
                // GetDelegateForFunctionPointer runs.
                var fp = GetProcAddress(m, "sntlInitStandaloneSystem"); // Find the method within the DLL
                var fpe = (InitStandaloneSystemDelegate)Marshal.GetDelegateForFunctionPointer(fp, // Marshal the delegate
                    typeof(InitStandaloneSystemDelegate));

                // The GUID is passed in its default string form, lower-case with hyphens.
                status = fpe(GUID, featureName, featureVersion); // Actual call to SafeNet
            }
            finally
            {
                // The native code must be finished before unloading; the delegate is never used
                // after this point.
                FreeLibrary(m); // Unload DLL
            }

            return status;
        }
    }
}
