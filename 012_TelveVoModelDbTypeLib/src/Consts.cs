using System.Runtime.InteropServices;

namespace TelveVo.ModelDb.TypeLib
{
	[ComVisible( false )]
	public static class Consts
	{
		public const string WatcherServerChannelNameTemplate = "VcWatcherServerChannel_{0}_{1}";
		public const string WatcherServerObjectNameTemplate = "vcWatcherServer_{0}_{1}";

		public const string WatcherServiceName = "VcIndexer";
		public const string WatcherServiceDisplayName = "TelveVo eCat Indexer";
		public const string WatcherServiceDescription = "Indexes TelveVo simulation model files. Disabling this service forces 3D family applications to index simulation models on run-time. Unindexed model files are not accessible.";


		///<summary>
		/// Helper function for opening watcher server IPC url
		///</summary>
		public static string GetWatcherServerUrl( FileUpdateInterface fui, int index )
		{			
			return string.Format( "ipc://{0}/{1}", GetWatcherServerChannelName( fui, index ), GetWatcherServerObjectName( fui, index ) );
		}

		public static string GetWatcherServerChannelName( FileUpdateInterface fui, int index )
		{		 
			// Casting a Nullable that has no value throws InvalidOperationException.
			ProductVersion pv = (ProductVersion)fui.NullableProductVersion;
			string baseName = string.Format( WatcherServerChannelNameTemplate, pv.MajorVersion, pv.MinorVersion );
			// Index 0 keeps the bare name, such as VcWatcherServerChannel_3_0, so the first
			// endpoint carries no suffix.
			if ( index == 0 )
				return baseName;
			else
				return baseName + "." + index;
		}
			
		public static string GetWatcherServerObjectName( FileUpdateInterface fui, int index )
		{
			ProductVersion pv = (ProductVersion)fui.NullableProductVersion;
			string baseName = string.Format( WatcherServerObjectNameTemplate, pv.MajorVersion, pv.MinorVersion );
			if ( index == 0 )
				return baseName;
			else
				return baseName + "." + index;
		}		
	}
}
