/*
 * Declares the COM-visible contract for configuring where models are found and how the database is
 * reached. Local paths take a name, file path, search filter and user id; remote paths take a
 * name, URL and synchronization interval; both kinds are listed as a two-dimensional string array.
 * It also manages the connection string and user setup, and applies configuration changes in a
 * blocking or asynchronous form.
 */
#region Using directives.

using System;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region PathConfigurationInterface

	[ComVisible(true)]	
	[Guid("DF4A9F79-C837-4408-B3FA-8AE3714ECDE5")]		
	public interface PathConfigurationInterface 
	{		
		string[,] ListPathsAsStringArray(bool all, bool remote, bool translateNames);
		int GetUserId();
		string[] GetPathAsStringArray(int pathId, bool translateName);
		//Returns newly added pathId, return -1 for failure, return values below -1 tells the particular error
		int AddLocalPath(string name, string path, string searchFilter, int userid);		
		/// <summary>
		/// Unlike AddLocalPath, the update also takes a defaultPathId.
		/// </summary>
		bool UpdateLocalPath(int id, string name, string path, string searchFilter, int userid, int defaultPathId);
		bool RemoveLocalPath(int id);
		int AddRemotePath(string name, string url, int synchronizationInterval);
		bool UpdateRemotePath(int id, string name, string url, int synchronizationInterval);		
		bool RemoveRemotePath(int id);
		bool ReadConnectionString();
		void ApplyConfigurationChangesAsynchronous();
		void ApplyConfigurationChanges();
		
		bool SynchronizeRemoteDb(int id, bool loadImages);

		bool TestConnectionString(string connectionString);
		bool ValidConnectionString { get; }
		string UserMaterialsPath { get; }
		string UserBitmapsPath { get; }
		string ConnectionString { get; set; }
		bool InitializeUser();
        void Dispose();
	}

	#endregion
}
