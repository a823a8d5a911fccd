#region Using directives.

using System;
using System.Data;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{	
	[ComVisible(false)]
	public enum FileProcessing : int
	{
		/// <summary>
		/// Failed is zero, so an uninitialised FileProcessing value reads as a failure.
		/// </summary>
		Failed = 0,
		Removed,
		Added,
		Updated,
		NoProcessing
	}

	[ComVisible(false)]
	public interface FileUpdateInterface : IDisposable
	{
		//Return value tells if the file was added / updated / possibly deleted etc
		FileProcessing FileTouched(int rootId, string path);		

		/// <summary>
		/// Maps file paths under the root to their stored timestamps for comparison against the
		/// disk.
		/// </summary>
		System.Collections.Generic.Dictionary<string, DateTime> GetDbFileSystemImage(int rootId);
		
		///<summary>
		/// Schedules synchronization of this remote db with local db to be done as soon as possible
		///</summary>
		///<remarks>
		/// Remote db is set in mirrored mode until the synchronization is over. If file watcher gets
		/// url update notification from the remote database before the synchronization, database
		/// code must use synchronized urls.
		///</remarks>
		bool ScheduleRemoteDbSynchronization(int pathId);

		/// <summary>
		/// Gets the DateTime when the next synchronization of remote dbs is due
		/// </summary>
		DateTime GetNextSynchronizationTime();
        /// <summary>
        /// Returns the folder holding the model database files.
        /// </summary>
        string GetModelDbDir();

		///<summary>
		/// Must be invoked before using the other methods
		///</summary>
		Nullable<ProductVersion> NullableProductVersion { get; set; }

		HelperInterface HelperInterface { get; }
		
		///<summary>
		/// Sets in db paths table a flag meaning that file watcher (or in some cases code invoked from file watcher, 
		/// for example synchronization with remote db) is working inside transaction so that 
		/// it can be rolled back and the work must be started from begining
		///</summary>
		bool SetWatcherWorkInProgress(bool value);

		///<summary>
		/// Remove a client registered to receive watcher state information
		///</summary>
		bool RemoveWatcherClient(string clientUrl);

		///<summary>
		/// Get a list of registered remoting clients
		///</summary>
		string[] GetWatcherClients();

		///<summary>
		/// removes the paths with flag set
		///</summary>
		///<returns> Returns true if any paths were removed </returns>
		bool RemovePathsMarkedForDeletion();

		///<summary>
		///Updates the path url's where the host in neighborhood has been renamed
		///</summary>
		///<returns>Returns true if any paths were updated</returns>
		bool UpdatePathsMarkedForUpdate();
        
        /// <summary>
        /// Lets callers check before use that the version has been set and initialisation finished.
        /// </summary>
        bool IsInitialized { get; }

		/// <summary>
		/// Passed by ref so the long synchronization can be cancelled by setting abort to true.
		/// </summary>
		void SynchronizeRemoteDbs(ref bool abort);

		DataTable GetWatchedPaths();

		///<summary>
		/// Test if the database connection is working
		///</summary>
		bool ValidConnectionString { get; }

		string[] GetFilePathsUnderPath(string path);

		/// <summary>
		/// Listeners receive AttributesChanged; each added listener should be removed to release
		/// it.
		/// </summary>
		void AddListener(DbListener listener);
		void RemoveListener(DbListener listener);
	}
}
