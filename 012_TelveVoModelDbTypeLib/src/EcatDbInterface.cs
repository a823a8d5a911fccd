/*
 * Declares the main model database contract together with the enums it uses for categories,
 * default paths and model lists, plus a listener for attribute changes. EcatDbInterface extends
 * FileUpdateInterface, so one object serves both the application-facing queries here and the
 * file-watcher operations declared there. Queries return a DataTable, a DataRow or an open
 * DbDataReader; like any ADO.NET reader, the readers should be closed when done. Models are
 * addressed by numeric id, URL or vcid, and GetModelIdByUrl and GetModelIdByVcid turn the latter
 * two into the id the other methods take.
 */
#region Using directives.

using System;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

#endregion

namespace TelveVo.ModelDb.TypeLib
{
	#region CategoryId

	/// <summary>
	/// Values run NoCategory 0, Component 1, Layout 2, Other 3, ComponentPackage 4 and
	/// FirstInvalidCategoryId 5, with Undefined set apart at -1.
	/// </summary>
	[ComVisible(false)]
	public enum CategoryId : int
	{
		NoCategory =0 ,
		Component,
		Layout,
		Other,
		ComponentPackage,
		// No category filter: one past the last category, and below the first.
		FirstInvalidCategoryId,
		Undefined = -1

	}

	#endregion

	#region SpecialAttributeId
	
	[ComVisible(false)]
	public enum SpecialAttributeId : int
	{
		NoGrouping = 0
	}
	#endregion

	#region DefaultPath

	[ComVisible(false)]
	public enum DefaultPath : int
	{
		/// <summary>
		/// The two special entries sit at 9998 and 9999, clear of the sequential ones where
		/// NonDefault is 0 and MyComponents through SharedModels take 1 to 6.
		/// </summary>
		Default2007 = 9998,
		FromRegistry = 9999,
		NonDefault = 0,
		MyComponents,
		MyLayouts,
		Downloaded,
		Materials,
		Bitmaps,
		SharedModels
	}

	#endregion DefaultPath

	#region DefaultModelList

	[ComVisible(false)]
	public enum DefaultModelList : int
	{
		/// <summary>
		/// Built-in lists take 1 to 7, AddNewList and CreateComponentPackage sit apart at 1000 and
		/// 1001, and the two negative values lie below every list id.
		/// </summary>
		Undefined = -2,
		NonDefault = -1,
		AddNewList = 1000,
		CreateComponentPackage = 1001,
		RecentlyAdded = 1,
		RecentlyChanged = 2,
		RecentlyAccessed = 3,
		CurrentlyOpen = 4,
		ConflictingModels = 5,
		EcatPackage = 6,
		GenericTypeList = 7
	}

	#endregion DefaultModelList

	/// <summary>
	/// FileUpdateInterface.AddListener and RemoveListener register and drop implementations of this
	/// single-callback interface.
	/// </summary>
	[ComVisible(false)]
	public interface DbListener
	{
		void AttributesChanged();
	}

	[ComVisible(false)]
	public interface EcatDbInterface : FileUpdateInterface
							   # region IDisposable Members 

							   , IDisposable

		#endregion IDisposable Members
	{
		string AppMyDocumentsFolder 
		{
			get;
		}
		bool InternetAvailable
		{
			get;
			set;
		}

		bool PathConfigurationChangedWhileInitializing
		{
			get;
		}

		ProductVersion ProductVersion 
		{
			get;
			set;
		}

		string PublicAllUsersDataFolder
		{
			get;
		}

		string UserAppDataFolder
		{
			get;
		}

		string UserBitmapsPath
		{
			get;
		}
		string UserMaterialsPath 
		{
			get;
		}

		bool AddComponentToCurrentlyOpenLayout(string vcid);
		bool AddModelToModelList(int listId,int modelId);
		int AddNewModelList(string name,int userId);
		bool AddWatcherClient(string channelUrl);
		bool AddWebSite(string name,string url);
		bool CloneDatabaseSettings(EcatDbInterface source);
		DataTable ExportTable(string tableName);
		int GetAttributeId(string attributeName);
		DbDataReader GetAttributesReader(bool onlyBrowsable, string typeName, CategoryId categoryId, bool onlyUnhidden, bool detailsOrder, bool onlyUserAttributes, bool onlyDetailsShown);
		
		DbDataReader GetAttributeValues(int attributeId, string type, CategoryId categoryId);
		/// <summary>
		/// One overload filters by a second attribute, its value, category and user; the other
		/// takes a single attribute, category and user.
		/// </summary>
		DbDataReader GetAttributeValuesWithContent(int attributeId1, int attributeId2, string value1, CategoryId categoryId,int userid);
		DbDataReader GetAttributeValuesWithContent(int attributeId, CategoryId categoryId, int userId); 
		

		CategoryId GetCategoryId(string name);
		byte[] GetImage(int modelId);
		DataTable GetMissingDependencies(int modelId);
		DataTable GetModel(int modelId);
		DataTable GetModelDependencies(int modelId);
		int GetModelIdByUrl(string url);
		int GetModelIdByVcid(string vcid);
		DbDataReader GetModelListModels(int listId,DefaultModelList defaultListId, string sourcePath);
		DbDataReader GetModelLists(int userId);
		DataTable GetModelRevisions(int modelId);
		
		/// <summary>
		/// GetModelsDataTable and GetModelsReader take the same thirteen parameters and differ only
		/// in returning a filled DataTable or an open reader.
		/// </summary>
		DataTable GetModelsDataTable(string searchStr, bool includeComponents, bool includeLayouts, bool includeOtherFiles, bool includeComponentPackages, int[] attributeIds, string[] values, int modelListId, string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote);
		DbDataReader GetModelsReader(string searchStr, bool includeComponents, bool includeLayouts, bool includeOtherFiles, bool includeComponentPackages, int[] attributeIds, string[] values, int modelListId, string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote);
		
		string GetModelUrl(int id);
		DataRow GetPath(int id, bool translateName);
		string GetPathUrlById(int pathid);
		DataTable GetProductVersions();
		int GetUserId();
		string GetUserName();
		DataTable GetUsers();
		DbDataReader GetWebSites();
		bool InitializeUser();
		bool IsWatcherServiceRunning();
		DataTable ListPaths(bool all, bool remote, bool translateNames);
		DataTable ListPaths(bool all, bool remote, bool translateNames, int userId);
		bool ModelHasProblems( int modelId );
		bool RemoveComponentFromCurrentlyOpenLayout(string vcid);
		bool RemoveModelFromModelList(int listId,int modelId);
		bool RemoveModelList(int listId);
		bool RemoveWebSite(int id);
		bool RenameModelList(int listId,string name);
		bool ReplaceCurrentlyOpenComponents(string[] vcids);
		void ResetAttributesCache();
	}
}
