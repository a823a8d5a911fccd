/*
 * Builds paired small and large image lists of shell icons for folders and files, caching one
 * image index per file extension. Construction sizes both lists and adds the closed and open
 * folder icons first. GetTheFileIconIndex extracts a name's extension and checks the cache. On a
 * miss, AddFileIcon asks SHGetFileInfo for both icon sizes and appends them to the lists in step.
 * When Shell32.Available is false, folder icons load from .ico files and files get
 * FileGenericIconIndex; StatusUpdate separately writes text to an optional StatusBar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelveVo.EcatUi.FileSystemImageList {
	#region StatusUpdate Class	
	/// <summary>
	/// Forwards text to a status bar when one is attached, registering itself in the given
	/// container under the name in CLASS_STATUSUPDATE.
	/// </summary>
	internal class StatusUpdate : System.ComponentModel.Component {
		// class
		private const string CLASS_STATUSUPDATE = "StatusUpdate";
		
		private StatusBar theStatusBar;
		
		public StatusUpdate(System.ComponentModel.IContainer container, 
							StatusBar status)
		{
			container.Add(this, CLASS_STATUSUPDATE);	
			theStatusBar = status;
		} // StatusUpdate
		
		public StatusUpdate(System.ComponentModel.IContainer container)
		{
			container.Add(this, CLASS_STATUSUPDATE);		
			theStatusBar = null;
		} // StatusUpdate
		
		// methods
		public System.Windows.Forms.StatusBar StatusBar
		{
			get {return theStatusBar;}
			set {theStatusBar = value;}
		}
		/// <summary>
		/// Does nothing until a StatusBar is supplied, so callers need not check first.
		/// </summary>
		public void Update(string updateText)
		{	
			if(this.StatusBar != null)
			{
				theStatusBar.Text= updateText;
			}
		} // Update
		
	} // StatusUpdate
	#endregion
	
	#region FileSystemImageList Class
	
	/// <summary>
	/// FileSystemImageList class allows system to popluate a el
	/// with file system icons
	/// </summary>
	[ComVisible(false)]
	public class FileSystemImageList : System.ComponentModel.Component {
		
		// constants
		public const int FolderClosedIconIndex = 0;
		public const int FolderOpenIconIndex = 1;
		public const int FileGenericIconIndex = 2;
		private const string CLASS_FILESYSTEMIMAGELIST = "FileSystemImageList";
		
		// object fields
		private Shell32 theShell32 = new Shell32();
		
		/// <summary>
		/// Maps an extension with its leading dot, such as ".txt", to its index in both image
		/// lists; keys are case-sensitive, so ".TXT" gets its own entry.
		/// </summary>
		private Hashtable theExtensionIconIndex;
		private ImageList theSmallImageList, theLargeImageList;
		private System.Drawing.Size sizeSmall, sizeLarge;
		

		public FileSystemImageList(System.ComponentModel.IContainer container, 
									Size sizeSmall, Size sizeLarge)
		{
			this.sizeLarge = sizeLarge;
			this.sizeSmall = sizeSmall;
			container.Add (this, CLASS_FILESYSTEMIMAGELIST);
			InitializeComponent();
		} // FileSystemImageList

		public FileSystemImageList(Size sizeSmall, Size sizeLarge)
		{
			this.sizeLarge = sizeLarge;
			this.sizeSmall = sizeSmall;
			InitializeComponent();
		} // FileSystemImageList

		/// <summary>
		/// Both lists share depth and transparency so one index names the same icon in each; the
		/// folder icons are added first to land at FolderClosedIconIndex and FolderOpenIconIndex.
		/// </summary>
		public void InitializeComponent()
		{
			theSmallImageList = new ImageList();
			theSmallImageList.ColorDepth = ColorDepth.Depth32Bit;
			theSmallImageList.ImageSize = sizeSmall;
			theSmallImageList.TransparentColor = Color.Transparent;

			theLargeImageList = new ImageList();
			theLargeImageList.ColorDepth = ColorDepth.Depth32Bit;
			theLargeImageList.ImageSize = sizeLarge;
			theLargeImageList.TransparentColor = Color.Transparent;
			theExtensionIconIndex = new Hashtable();
		
			AddFolderIcon(0u);
			AddFolderIcon(Shell32.SHGFI_OPENICON);
			AddFileIcon(null, null);
		} // InitializeComponent

		public ImageList SmallImageList
		{
			get {return theSmallImageList;}
		}

		public ImageList LargeImageList
		{
			get {return theLargeImageList;}
		}
		
		private void AddFolderIcon(uint flags)
		{
			if (!Shell32.Available)
			{
				// Without shell32 the control's own folder icons stand in.
				string name = (flags & Shell32.SHGFI_OPENICON) != 0 ? "Browse_Folder_Open.ico" : "Browse_Folder_Closed.ico";
				theLargeImageList.Images.Add(Ecathelpers.LoadIcon(name, sizeLarge));
				theSmallImageList.Images.Add(Ecathelpers.LoadIcon(name, sizeSmall));
				return;
			}
			// With SHGFI_USEFILEATTRIBUTES and a null path, SHGetFileInfo returns the icon for the
			// directory attribute alone, without reading any real folder.
			flags = flags | Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;
			Shell32.SHFILEINFO shInfo = new Shell32.SHFILEINFO();
			Shell32.SHGetFileInfo(null, 
												Shell32.FILE_ATTRIBUTE_DIRECTORY, 
												ref shInfo, 
												Convert.ToUInt32(Marshal.SizeOf(shInfo)), 
												flags);
			System.Drawing.Icon myIcon = System.Drawing.Icon.FromHandle(shInfo.hIcon);
			theLargeImageList.Images.Add(myIcon);
			User32.DestroyIcon(shInfo.hIcon);
		
			// The flags keep SHGFI_ICON, SHGFI_USEFILEATTRIBUTES and any SHGFI_OPENICON from the
			// large request, so only the size changes.
			flags = flags | Shell32.SHGFI_SMALLICON;
			Shell32.SHGetFileInfo(null, 
								Shell32.FILE_ATTRIBUTE_DIRECTORY, 
								ref shInfo, 
								Convert.ToUInt32(Marshal.SizeOf(shInfo)), 
								flags);
			myIcon = System.Drawing.Icon.FromHandle(shInfo.hIcon);
			theSmallImageList.Images.Add(myIcon);
			User32.DestroyIcon(shInfo.hIcon);
									
		} // AddFolderIcon
		

		private int AddFileIcon(string filename, string extension)
		{
			// Without shell32 every file type shows the generic image.
			if(filename != null && Shell32.Available)
			{
				System.Drawing.Icon myIcon;
				Shell32.SHFILEINFO shInfo = new Shell32.SHFILEINFO();
				
				Shell32.SHGetFileInfo(extension, 
										Shell32.FILE_ATTRIBUTE_NORMAL,
										ref shInfo, 
										Convert.ToUInt32(Marshal.SizeOf(shInfo)), 
										Shell32.SHGFI_ICON 
										| Shell32.SHGFI_LARGEICON 
										| Shell32.SHGFI_USEFILEATTRIBUTES);
				myIcon = System.Drawing.Icon.FromHandle(shInfo.hIcon);
				theLargeImageList.Images.Add(myIcon);
				User32.DestroyIcon(shInfo.hIcon);
			
				shInfo = new Shell32.SHFILEINFO();
				Shell32.SHGetFileInfo(extension, 
										Shell32.FILE_ATTRIBUTE_NORMAL,
										ref shInfo, 
										Convert.ToUInt32(Marshal.SizeOf(shInfo)), 
										Shell32.SHGFI_ICON
										| Shell32.SHGFI_SMALLICON
										| Shell32.SHGFI_USEFILEATTRIBUTES);
				myIcon = System.Drawing.Icon.FromHandle(shInfo.hIcon);
				theSmallImageList.Images.Add(myIcon);
				User32.DestroyIcon(shInfo.hIcon);
				
				// Both lists grew by one, so the small list's last index is also the large list's;
				// caching it lets later lookups skip the shell.
				int imageListIndex = this.SmallImageList.Images.Count - 1;
				theExtensionIconIndex.Add(extension, imageListIndex);
				return imageListIndex;
			}
			
			else
			{
				return FileGenericIconIndex;
			}
		} // AddFileIcon
		
		public int GetTheFileIconIndex(string filename)
		{
			// Example: "report.tar.gz" yields ".gz", ".bashrc" yields ".bashrc", and "README" has
			// no dot and gets FileGenericIconIndex.
			int lastDot = filename.LastIndexOf(".");
			if (lastDot > -1)
			{
				string extension = filename.Substring(lastDot);
				if (! theExtensionIconIndex.ContainsKey(extension))
					return AddFileIcon(filename, extension);
				else
					return (int)theExtensionIconIndex[extension];
			}
			return FileGenericIconIndex;
		} // GetTheFileIconIndex
    } // FileSystemImageList
    #endregion
}
