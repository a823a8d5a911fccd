using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using TelveVo.WatcherLibrary;
using TelveVo.ModelDb;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.WatcherComServer
{
	/// <summary>
	/// Functionality for starting and stoping watcher library
	/// </summary>
	class WatcherFunctionality
	{
		#region Private members

		/// <summary>
		/// Contains all watcher instances
		/// </summary>
		static Dictionary<int, WatcherFunctionality> instances = new Dictionary<int, WatcherFunctionality>();

		/// <summary>
		/// Static lock
		/// </summary>
		static object staticLock = new object();

		/// <summary>
		/// This instance lock
		/// </summary>
		object thisLock = new object();

		#endregion

		#region Private constructor

		/// <summary>
		/// The watcher and database are created later, on the first start.
		/// </summary>
		private WatcherFunctionality(ProductVersion version)
		{
			watcher = null;
			db = null;
			runCount = 0;
			productVersion = version;
		}

		#endregion

		#region Private methods

		private static int VersionToId(ProductVersion version)
		{
			// Each major and minor pair maps to one key, so version 3.2 gives 3 * 100 + 2 = 302.
			return version.MajorVersion * 100 + version.MinorVersion;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Gets the instance of the watcher from the dictionary of instances
		/// </summary>
		/// <param name="version">The version of the product that will be synched</param>
		public static WatcherFunctionality GetInstance(ProductVersion version)
		{
			WatcherFunctionality instance;
			// enter lock for static variable
			lock (staticLock)
			{
				int id = WatcherFunctionality.VersionToId(version);
				// Check if we have a watcher instance available
				if (!instances.ContainsKey(id))
				{
					// Does not exists, create it and add to the dictionary
					instance = new WatcherFunctionality(version);
					// Entries are never removed, so a stopped watcher restarts later on this same
					// instance.
					instances.Add(id, instance);
				}
				else
				{
					// Already instanced, just get it
					instance = instances[id];
				}
			} // static lock end
			// Start the watcher
			instance.StartWatcher();
			// The start runs outside the static lock and is guarded by the instance lock, so
			// starts for different versions do not wait on each other.
			return instance;
		}

		/// <summary>
		/// Releases the instance of the watcher
		/// </summary>
		/// <param name="wf">Watcher functionality instance </param>
		public static void ReleaseInstance(WatcherFunctionality wf)
		{
			wf.StopWatcher();
		}

		/// <summary>
		/// Stops the watcher
		/// </summary>
		private void StopWatcher()
		{
			lock (thisLock)
			{
				// check if we need to stop the watcher
				runCount--;
				// The watcher is stopped only when the last client's release brings the count back
				// to zero, so clients sharing a version never stop each other.
				if (runCount == 0 && watcher != null)
				{
					// shutdown
					watcher.Stop();
					watcher = null;
				}
			}
		}

		/// <summary>
		/// Starts the watcher
		/// </summary>
		private void StartWatcher()
		{
			lock (thisLock)
			{
				// check if we need to start the watcher
				runCount++;
				// Only the first client after the count reaches one creates the database and the
				// watcher, and later starts only add to the count.
				if (runCount == 1)
				{
					// startup
					try
					{
						if (watcher == null)
						{
							db = new Db(productVersion);
							if (db != null)
							{
								// The database object is handed to the watcher library through its
								// file update interface.
								watcher = new WatcherLibrary.WatcherLibrary(db);
								// Start synching
								watcher.StartSync();
							}
						}
					}
					catch (Exception)
					{
						runCount--;
						watcher = null;
						throw;
					}
				}
			} // this lock end
		}

		#endregion

		#region Private members

		int runCount;
		WatcherLibrary.WatcherLibrary watcher;
		TelveVo.ModelDb.TypeLib.EcatDbInterface db;
		TelveVo.ModelDb.TypeLib.ProductVersion productVersion;

		#endregion
	}

	/// <summary>
	/// Com server for starting and stopping watcher library 
	/// </summary>
	[Guid("3FCD7629-B476-4278-83C9-F270C641C797")]
	[ProgId("TelveVo.WatcherLibrary.WatcherComServer3")]
	[ComVisible(true)]
	public class WatcherComServer : WatcherComServerInterface
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public WatcherComServer()
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Starts the instance of the watcher com server
		/// </summary>
		/// <param name="version">The version of the product</param>
		public void Start(ProductVersion version)
		{
			// Every call adds one to the shared count for this version.
			watcher = WatcherFunctionality.GetInstance(version);
		}

		/// <summary>
		/// Shutdowns the instance of the watcher com server
		/// </summary>
		public void ShutDown()
		{
			if (watcher != null)
			{
				WatcherFunctionality.ReleaseInstance(watcher);
				// Clearing the field makes a second ShutDown do nothing, so each client lowers the
				// shared count at most once per Start.
				watcher = null;
			}
		}

		#endregion

		#region Private members

		WatcherFunctionality watcher;

		#endregion
	}

	/// <summary>
	/// Watcher com server interface for starting and stopping library instance
	/// </summary>
	[Guid("177BF7EB-DE3C-4dd8-9D64-24E7BC0584CA")]
	[ComVisible(true)]
	public interface WatcherComServerInterface
	{
		/// <summary>
		/// Starts the watcher com server instance
		/// </summary>
		/// <param name="version">the version of the product</param>
		void Start([MarshalAs(UnmanagedType.Struct)]ProductVersion version);

		/// <summary>
		/// shutdowns the watcher com server instance
		/// </summary>
		void ShutDown();
	}
}
