/*
 * Runs the file watcher end to end against a real Db. Each test first registers a fresh product
 * version in a Mono registry kept under a temp folder, opens a Db for it and adds a watched local
 * folder for *.txt and *.vcm files. It then starts WatcherComServer instances, or calls the
 * watcher over IPC, and checks the results by polling the database's model search and its recorded
 * file dates until they change or a timeout passes. Dispose shuts down every server started
 * through Start, then disposes the Db and deletes the version's data folder and the whole temp
 * root.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Microsoft.Win32;
using TelveVo.ModelDb;
using TelveVo.ModelDb.TypeLib;
using TelveVo.WatcherComServer;
using Xunit;

// The watchers share static IPC state (WatcherRemoter), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveVo.WatcherLibrary.Tests
{
	/// <summary>
	/// The indexer's jobs as the host runs them: WatcherComServer.Start / ShutDown over the real Db
	/// (SQL CE stand-in), on folders of files made here, and the watcher's IPC interface as the eCat
	/// control and Db reach it. Each test takes its own product version (database, channels, mutex).
	/// </summary>
	public class WatcherTests : IDisposable
	{
		/// <summary>
		/// Seeds minor versions from the tick count, taken modulo 500 and times 10, so separate
		/// runs seldom reuse a version; a TickCount of 123456 gives 456 * 10 = 4560, and the first
		/// test then takes minor 4561.
		/// </summary>
		private static int lastMinor = Environment.TickCount % 500 * 10;
		/// <summary>
		/// One root for the whole run, holding the registry and each version's folders; every
		/// Dispose deletes it, and the next test's registry write and folder creation make it
		/// again.
		/// </summary>
		private static readonly string temp = Path.Combine(Path.GetTempPath(), "watchertests_" + Guid.NewGuid().ToString("N"));

		private readonly ProductVersion version;
		private readonly Db db;
		private readonly string models;
		private readonly string dataDir;
		private readonly int pathId;
		private readonly List<WatcherComServer.WatcherComServer> servers = new List<WatcherComServer.WatcherComServer>();

		static WatcherTests()
		{
			// Runs before any test touches Registry, so every key the tests and Db write lands
			// under the temp root and not in the machine's own registry.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(temp, "registry"));
		}

		public WatcherTests()
		{
			version = new ProductVersion(95, Interlocked.Increment(ref lastMinor), 0, "2095", "TelveVo", "English", "unassigned");
			string key = @"Software\TelveVo\" + version.InternalVersion;
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
			{
				// Db takes its template database from the folder named by VcIndexerDir; the test
				// output folder is given here.
				k.SetValue("VcIndexerDir", AppDomain.CurrentDomain.BaseDirectory);
			}
			// Checks that the key really went to the temp registry, which proves
			// MONO_REGISTRY_PATH took effect.
			Assert.True(Directory.Exists(Path.Combine(temp, "registry", "LocalMachine")), "reg");
			dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelveVo", version.InternalVersion);
			// Removes a database folder left by an earlier run with the same version, so Db starts
			// from its template.
			if (Directory.Exists(dataDir))
			{
				Directory.Delete(dataDir, true);
			}
			models = Directory.CreateDirectory(Path.Combine(temp, version.InternalVersion, "models")).FullName;
			db = new Db(version);
			Assert.True(db.IsInitialized, "init");
			// The patterns are separated by semicolons; a non-positive id means the path was not
			// added, and the tests below would watch nothing.
			pathId = Paths.AddLocalPath("models " + version.InternalVersion, models, "*.txt;*.vcm", 0);
			Assert.True(pathId > 0, "path " + pathId);
		}

		public void Dispose()
		{
			// Servers are shut down before the Db they index is disposed.
			foreach (WatcherComServer.WatcherComServer s in servers)
			{
				s.ShutDown();
			}
			db.Dispose();
			Directory.Delete(dataDir, true);
			Directory.Delete(temp, true);
		}

		/// <summary>
		/// Db implements PathConfigurationInterface; the path calls go through that interface.
		/// </summary>
		private PathConfigurationInterface Paths { get { return db; } }

		private WatcherComServer.WatcherComServer Start()
		{
			// The server is listed before Start runs, so Dispose still shuts it down if Start
			// throws partway.
			WatcherComServer.WatcherComServer server = new WatcherComServer.WatcherComServer();
			servers.Add(server);
			server.Start(version);
			return server;
		}

		/// <summary>The watcher as a client reaches it: over IPC, at the URL that Consts gives.</summary>
		private WatcherRemotingInterface Remote(int index)
		{
			// GetObject only builds a proxy; a call on it throws RemotingException when no watcher
			// listens at the URL, which StartIndexesTheFolderAndIsSharedByCount relies on.
			return (WatcherRemotingInterface)Activator.GetObject(typeof(WatcherRemotingInterface), Consts.GetWatcherServerUrl(db, index));
		}

		private string Model(string name, string dir = null)
		{
			// The content contains the file name, which is the word the search in Found looks for.
			string path = Path.Combine(dir ?? models, name);
			File.WriteAllText(path, "model " + name);
			return path;
		}

		private bool Found(string word)
		{
			DataTable dt = db.GetModelsDataTable(word, true, true, true, true, null, null, 0, null, 0, 0, true, true);
			// A null table counts as not found, as does an empty one.
			return dt != null && dt.Rows.Count > 0;
		}

		private DateTime Indexed(string path)
		{
			DateTime modified;
			// Returns the modification time the database holds for the file, or MinValue when it
			// has none, so a comparison with a set date fails until the watcher has read the file
			// again.
			return ((FileUpdateInterface)db).GetDbFileSystemImage(pathId).TryGetValue(path, out modified) ? modified : DateTime.MinValue;
		}

		private static bool Wait(Func<bool> condition, int ms = 30000)
		{
			// Polls every 100 ms; the final check after the loop lets a condition that turns true
			// right at the timeout still count. Short timeouts used with Assert.False show that
			// nothing happens within that time.
			for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(100))
			{
				if (condition())
				{
					return true;
				}
			}
			return condition();
		}

		/// <summary>
		/// A Unix libc call: returns 0 on success and makes a second name for the same file.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		private static extern int link(string oldPath, string newPath);

		/// <summary>
		/// Dates the file through a hard link outside the watched folder: the folder's
		/// FileSystemWatcher sees nothing, the disk differs from the database.
		/// </summary>
		private DateTime ChangeUnseen(string path)
		{
			// The extra name is placed directly under the temp root, outside the watched models
			// folder.
			string other = Path.Combine(temp, Guid.NewGuid().ToString("N"));
			Assert.Equal(0, link(path, other));
			DateTime date = new DateTime(2020, 1, 2, 3, 4, 5);
			// Both names share one inode, so the original file takes the new date, while the
			// watcher gets no event for the models folder.
			File.SetLastWriteTime(other, date);
			File.Delete(other);
			return date;
		}

		[Fact]
		public void StartIndexesTheFolderAndIsSharedByCount()
		{
			Model("startalpha.txt");
			// Two Start calls on one version share a single running watcher.
			WatcherComServer.WatcherComServer first = Start();
			WatcherComServer.WatcherComServer second = Start();
			Assert.True(Wait(() => Found("startalpha")));

			// After one of two shutdowns the watcher keeps indexing and still answers over IPC.
			second.ShutDown();
			Model("startbeta.txt");
			Assert.True(Wait(() => Found("startbeta")));
			Remote(1).RequestWorkingState();

			// The last shutdown stops it: IPC calls fail and a new file stays unindexed for 2
			// seconds.
			first.ShutDown();
			Model("startgamma.txt");
			Assert.Throws<RemotingException>(() => Remote(1).RequestWorkingState());
			Assert.False(Wait(() => Found("startgamma"), 2000));
		}

		[Fact]
		public void FileEventsReachTheDatabase()
		{
			string sub = Directory.CreateDirectory(Path.Combine(models, "sub")).FullName;
			// A file in a subfolder made before Start shows that the first scan goes into
			// subfolders.
			Model("eventgamma.txt", sub);
			Start();
			string path = Model("eventalpha.txt");
			Assert.True(Wait(() => Found("eventalpha") && Found("eventgamma")));

			DateTime date = new DateTime(2021, 5, 6, 7, 8, 9);
			File.SetLastWriteTime(path, date);
			// A changed write time must reach the database as the recorded date.
			Assert.True(Wait(() => Indexed(path) == date));

			string renamed = Path.Combine(models, "eventbeta.txt");
			File.Move(path, renamed);
			Assert.True(Wait(() => Found("eventbeta") && !Found("eventalpha")));

			File.Delete(renamed);
			// Deleting the subfolder must also remove the files indexed from it.
			Directory.Delete(sub, true);
			Assert.True(Wait(() => !Found("eventbeta") && !Found("eventgamma")));
		}

		[Fact]
		public void FolderMovedInIsIndexed()
		{
			Start();
			// Waiting for Idle ensures the initial scan is over, so only the folder move itself
			// can bring the file in.
			Assert.True(Wait(() => Remote(1).RequestWorkingState() == WatcherWorkingState.Idle));
			string inner = Directory.CreateDirectory(Path.Combine(temp, version.InternalVersion, "outside", "inner")).FullName;
			Model("movedalpha.txt", inner);
			Directory.Move(Path.GetDirectoryName(inner), Path.Combine(models, "moved"));
			Assert.True(Wait(() => Found("movedalpha")));
		}

		[Fact]
		public void ClientsGetStateAndRefreshAndDeadOnesAreDropped()
		{
			// No server listens at this URL; the watcher must drop the client once it cannot reach
			// it after starting.
			string dead = "ipc://deadclient_" + Guid.NewGuid().ToString("N") + "/client";
			Assert.True(db.AddWatcherClient(dead));
			Start();
			Assert.True(Wait(() => Array.IndexOf(((FileUpdateInterface)db).GetWatcherClients(), dead) < 0));

			// The client lives in another AppDomain, as in another program; the domain is not unloaded,
			// since Mono 6.8 can abort while unloading a domain that has used remoting.
			AppDomain domain = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			// Client is a MarshalByRefObject, so this returns a proxy and every call crosses into
			// the other domain.
			Client client = (Client)domain.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
			try
			{
				Assert.True(Wait(() => Remote(1).RequestWorkingState() == WatcherWorkingState.Idle));
				// The client registers through one index and the test calls through others; all of
				// them reach the same watcher.
				Assert.Equal("state Idle", client.Register(Consts.GetWatcherServerUrl(db, 2)));
				Remote(3).PathConfigurationChanged();
				// A path configuration change must reach registered clients as a Refresh call.
				Assert.True(Wait(() => client.Log().Contains("refresh")));
				// A component with an attribute that the database lacks: the new column is told as well.
				using (ZipArchive zip = ZipFile.Open(Path.Combine(models, "clientalpha.vcm"), ZipArchiveMode.Create))
				using (StreamWriter w = new StreamWriter(zip.CreateEntry("component.dat").Open()))
				{
					// clientcolour is an attribute the database has no column for.
					w.Write("name \"clientalpha\"\nvcid \"client-alpha-1\"\nrevision \"1\"\nclientcolour \"red\"\n");
				}
				// Log joins entries with commas, so "inform ProcessingFiles," means a later entry
				// followed; the log must end with the return to Idle.
				Assert.True(Wait(() => client.Log().Contains("inform ProcessingFiles,") && client.Log().Contains("attributes") && client.Log().EndsWith("inform Idle")));
			}
			finally
			{
				// Unregisters the client's channel even when an assert above fails.
				client.Close();
			}
		}

		[Fact]
		public void NotifyFilesChangedFromDbReachesTheDatabase()
		{
			string path = Model("hintalpha.txt");
			Start();
			Assert.True(Wait(() => Found("hintalpha") && Remote(1).RequestWorkingState() == WatcherWorkingState.Idle));
			DateTime date = ChangeUnseen(path);
			// The hard-link change gave the watcher no event, so within 1.5 seconds the database
			// keeps the old date.
			Assert.False(Wait(() => Indexed(path) == date, 1500));

			((IUpdateHint)db).NotifyFilesChanged(new[] { path });
			// Db passes the hint to the watcher, which then reads the file again.
			Assert.True(Wait(() => Indexed(path) == date));
		}

		[Fact]
		public void ScanFileSystemFindsWhatTheWatcherMissed()
		{
			string path = Model("scanalpha.txt");
			Start();
			Assert.True(Wait(() => Found("scanalpha") && Remote(1).RequestWorkingState() == WatcherWorkingState.Idle));
			DateTime date = ChangeUnseen(path);
			// An explicit scan compares the disk with the database and picks up the date the
			// watcher never saw.
			Assert.True(Remote(1).ScanFileSystem(false, false));
			Assert.True(Wait(() => Indexed(path) == date));
		}

		[Fact]
		public void PathAddedThroughDbIsThenWatched()
		{
			Start();
			string other = Directory.CreateDirectory(Path.Combine(temp, version.InternalVersion, "other")).FullName;
			Model("pathalpha.txt", other);
			Assert.True(Paths.AddLocalPath("other " + version.InternalVersion, other, "*.txt", 0) > 0);
			// Adding a path through Db alone does not make the running watcher watch it.
			Assert.False(Wait(() => Found("pathalpha"), 1500));

			Paths.ApplyConfigurationChanges();
			// After ApplyConfigurationChanges the folder is scanned, and the later file shows that
			// it is watched live.
			Assert.True(Wait(() => Found("pathalpha")));
			Model("pathbeta.txt", other);
			Assert.True(Wait(() => Found("pathbeta")));
		}

		[Fact]
		public void RemoteStopAndStart()
		{
			Start();
			Assert.True(Remote(1).Stop());
			Model("stopalpha.txt");
			// While stopped, the watcher neither indexes the new file nor reacts to it.
			Assert.False(Wait(() => Found("stopalpha"), 2000));

			Assert.True(Remote(2).Start());
			// On restart, the file made while stopped is found.
			Assert.True(Wait(() => Found("stopalpha")));
		}

		/// <summary>
		/// SoftStop comes while the worker coordinator holds the mutex and waits for the start/stop
		/// lock, here held by the stopping thread.
		/// </summary>
		[Fact]
		public void AStopRightAfterTheMutexIsTakenEnds()
		{
			// Private fields are read by reflection to reach the moment between taking the mutex
			// and taking startStopLock.
			WatcherLibrary watcher = new WatcherLibrary(new Db(version));
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			object startStopLock = typeof(WatcherLibrary).GetField("startStopLock", flags).GetValue(watcher);
			Thread stopper = new Thread(() =>
			{
				lock (startStopLock)
				{
					watcher.SoftStart();
					// Wait's result is ignored; if mutexAcquired never becomes true, SoftStop runs
					// only after 30 seconds and the 20-second join below fails.
					Wait(() => (bool)typeof(WatcherLibrary).GetField("mutexAcquired", flags).GetValue(watcher));
					watcher.SoftStop();
				}
			}) { IsBackground = true };
			stopper.Start();
			// The test passes only if SoftStop returns while this thread still holds the lock,
			// that is, without a deadlock.
			Assert.True(stopper.Join(20000));
			watcher.Stop();
		}

		[Fact]
		public void AStartOnADatabaseThatFailsLeavesTheWatcherStopped()
		{
			ProductVersion broken = new ProductVersion(95, Interlocked.Increment(ref lastMinor), 0, "2095", "TelveVo", "English", "unassigned");
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"Software\TelveVo\" + broken.InternalVersion))
			{
				// An empty folder as VcIndexerDir gives Db no template, so it cannot initialize.
				k.SetValue("VcIndexerDir", Directory.CreateDirectory(Path.Combine(temp, "notemplate")).FullName);
			}
			Db failed = new Db(broken);
			Assert.False(failed.IsInitialized);
			WatcherLibrary watcher = new WatcherLibrary(failed);
			watcher.StartSync();
			// StartSync on a Db that failed to initialize must leave the watcher stopped.
			Assert.False(watcher.IsRunning());
			watcher.Stop();
			// Deletes the data folder made for the broken version beside this test's own one.
			Directory.Delete(Path.Combine(Path.GetDirectoryName(dataDir), broken.InternalVersion), true);
		}

		[Fact]
		public void SynchronizeRemoteDbLoadsTheRemoteCatalogue()
		{
			Start();
			string remote = Directory.CreateDirectory(Path.Combine(temp, version.InternalVersion, "remote")).FullName;
			// components.xml in the remote folder is the catalogue the synchronization reads; the
			// model listed there has no file on disk.
			File.WriteAllText(Path.Combine(remote, "components.xml"),
				"<components><vcm_component><name>remotealpha</name><vcid>remote-alpha-1</vcid><revision>1</revision>" +
				"<type>Robot</type><model_type>Component</model_type><file>remotealpha.vcm</file>" +
				"<date_modified>2020-01-02 03:04:05</date_modified></vcm_component></components>");
			int remoteId = Paths.AddRemotePath("remote " + version.InternalVersion, new Uri(remote).AbsoluteUri, 100000);
			Assert.True(remoteId > 0);
			// Adding the remote path does not load its catalogue.
			Assert.False(Wait(() => Found("remotealpha"), 1500));

			// Only an explicit synchronization over IPC brings the remote model into the search.
			Assert.True(Remote(1).SynchronizeRemoteDb(remoteId));
			Assert.True(Wait(() => Found("remotealpha")));
		}
	}

	/// <summary>
	/// A watcher client as the eCat control makes one: its own IPC server channel, registered with
	/// the watcher through AddWatcherClient2. It runs in another AppDomain, so calls cross remoting.
	/// </summary>
	public class Client : MarshalByRefObject, WatcherRemotingClientInterface
	{
		/// <summary>
		/// Filled by watcher callbacks on remoting threads and read by the test thread through Log,
		/// hence the locks.
		/// </summary>
		private readonly List<string> calls = new List<string>();
		private IpcServerChannel channel;

		public override object InitializeLifetimeService()
		{
			// A null lease never expires, so the watcher's proxy to this client keeps working
			// however long a test runs.
			return null;
		}

		public string Register(string watcherUrl)
		{
			string name = "watcherclient_" + Guid.NewGuid().ToString("N");
			// TypeFilterLevel.Low limits which types the channel's binary formatter deserializes
			// in incoming calls.
			BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
			// A unique name for both channel and port keeps clients of separate tests from
			// colliding.
			channel = new IpcServerChannel(name, name, provider);
			ChannelServices.RegisterChannel(channel, false);
			// Publishes this object at the URI name, so the URL below reaches it.
			RemotingServices.Marshal(this, name);
			WatcherRemotingInterface watcher = (WatcherRemotingInterface)Activator.GetObject(typeof(WatcherRemotingInterface), watcherUrl);
			// Gives the watcher both the object and its IPC URL.
			watcher.AddWatcherClient2(this, channel.GetUrlsForUri(name)[0]);
			// Returns a plain string, which crosses back to the test's domain by value.
			return "state " + watcher.RequestWorkingState();
		}

		public void Close()
		{
			ChannelServices.UnregisterChannel(channel);
		}

		public string Log()
		{
			lock (calls)
			{
				return string.Join(",", calls);
			}
		}

		public void InformWatcherWorkingState(WatcherWorkingState state)
		{
			lock (calls)
			{
				calls.Add("inform " + state);
			}
		}

		public void Refresh()
		{
			lock (calls)
			{
				calls.Add("refresh");
			}
		}

		public void AttributesChanged()
		{
			lock (calls)
			{
				calls.Add("attributes");
			}
		}
	}
}
