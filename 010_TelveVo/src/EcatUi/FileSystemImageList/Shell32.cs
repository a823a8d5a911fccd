using System;
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi.FileSystemImageList
{
	/// <summary>
	/// The shell32 call that FileSystemImageList uses to get the system icons of folders and file
	/// types. Available tells whether shell32 can be called at all (it cannot on Mono under Linux).
	/// </summary>
	[ComVisible(false)]
	public class Shell32
	{
		public const uint SHGFI_ICON = 0x000000100;
		public const uint SHGFI_LARGEICON = 0x000000000;
		public const uint SHGFI_SMALLICON = 0x000000001;
		public const uint SHGFI_OPENICON = 0x000000002;
		public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
		public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		private static bool? available;

		/// <summary>
		/// Asks shell32 once for the attributes of a folder, without an icon.
		/// </summary>
		public static bool Available
		{
			get
			{
				if (available == null)
				{
					try
					{
						SHFILEINFO info = new SHFILEINFO();
						SHGetFileInfo("folder", FILE_ATTRIBUTE_DIRECTORY, ref info, (uint)Marshal.SizeOf(info), SHGFI_USEFILEATTRIBUTES);
						available = true;
					}
					catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
					{
						available = false;
					}
				}
				return available.Value;
			}
		}
	}

	[ComVisible(false)]
	public class User32
	{
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool DestroyIcon(IntPtr hIcon);
	}
}
