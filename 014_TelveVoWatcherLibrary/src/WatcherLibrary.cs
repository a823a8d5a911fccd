/*
 * Watches the folders listed in a database, queues each file that changes under them, and hands
 * every queued file to the database once it has settled, while a second loop runs remote database
 * synchronizations on a schedule. SoftStart initializes the database and remoting, then starts a
 * coordinator thread. That thread takes a named machine-wide mutex shared by instances of the same
 * major and minor product version, and then runs the ProcessFiles and SynchronizeRemoteDbs
 * threads. File-system events, NotifyFilesChanged and ScanFileSystem all write into filesTouched,
 * keyed by path, and pulse it to wake ProcessFiles. SoftStop sets the abort flags, signals
 * abortHandle, pulses both monitors and joins the coordinator; Stop then also disposes the
 * database, remoting and mutex.
 */
namespace TelveVo.WatcherLibrary {
  using System;
  using System.IO;
  using System.Data;
  using System.Threading;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using TelveVo.ModelDb.TypeLib;

  // Silent component:
  [DesignerCategory("Code")]
  [ComVisible(false)]
  public class WatcherLibrary : WatcherInterface, IDisposable {
    
    #region member fields

    /// <summary>
    /// The Global\ prefix makes the name visible across sessions on the machine. The two
    /// placeholders are the product major and minor version, so version 3.2 gives
    /// Global\TelveVo_WatcherLibrary_3_2 and a 3.3 instance uses a different mutex.
    /// </summary>
    private const string mutexNameFormat = @"Global\TelveVo_WatcherLibrary_{0}_{1}";

    private FileUpdateInterface db;
    /// <summary>
    /// Interval at which the coordinator retries taking startStopLock, checking the abort flag
    /// between tries.
    /// </summary>
    private const int monitorLockWaitSleep = 500; // ms
    /// <summary>
    /// A touch is processed only after this many ms pass with no newer event for its path;
    /// ProcessFiles also sleeps this long between rounds that had work.
    /// </summary>
    private const int fileUnaccessedGuarantineTime = 500; // ms
    /// <summary>
    /// Pending touches keyed by full path, where a newer event replaces the older entry. The object
    /// is also the monitor that ProcessFiles waits on and that every producer pulses. It is
    /// recreated in Initialize on each start.
    /// </summary>
    private Dictionary<string, FileTouch> filesTouched;
    /// <summary>
    /// Keyed by the database path id that FileTouch.RootId refers to. It is rebuilt by AddWatchers,
    /// emptied when ProcessFiles exits, and guarded by watchersLock.
    /// </summary>
    private Dictionary<int, IdFileSystemWatcher> watchers;
    private Thread workerCoordinatorThread;
    /// <summary>
    /// Polled by ProcessFiles and passed by ref to remotingInterface.Initialize and ScanFileSystem,
    /// so those calls see SoftStop set it.
    /// </summary>
    private bool workerThreadAbortRequest = false;
    /// <summary>
    /// Passed by ref to db.SynchronizeRemoteDbs so a long synchronization can see the stop request.
    /// </summary>
    private bool synchronizerThreadAbortRequest = false;
    /// <summary>
    /// Set only by a successful SoftStart and cleared by SoftStop; IsRunning reports it.
    /// </summary>
    private bool running = false;
    private WatcherDbListener watcherDbListener;
    private WatcherRemoter remotingInterface;
    private HelperInterface helpers;
    /// <summary>
    /// Created in the Db setter with no initial owner; AcquireMutex takes it later.
    /// </summary>
    private Mutex mutex;
    /// <summary>
    /// Whether this instance currently holds the mutex; read and written under sharedMutexLock.
    /// </summary>
    private bool mutexAcquired;
    /// <summary>
    /// Stays false until the first IndicateWorkInProgress call, so that call reports the state even
    /// when it has not changed.
    /// </summary>
    private bool workInProgressInformed;
    /// <summary>
    /// Combined as bit flags, so processing files and synchronizing can be reported at once.
    /// </summary>
    private WatcherWorkingState workingState;
    /// <summary>
    /// True only between ProcessFiles' initial scan and its exit; ScanFileSystem calls not made
    /// from ProcessFiles itself do nothing while it is false.
    /// </summary>
    private bool processFilesInitialized;
    private object watchersLock = new object();
    private object sharedMutexLock = new object();
    /// <summary>
    /// Set by SoftStop so a coordinator blocked in AcquireMutex wakes without the mutex.
    /// </summary>
    private ManualResetEvent abortHandle = new ManualResetEvent(false);
    /// <summary>
    /// Monitor the synchronizer waits on until the next synchronization time or a pulse from a
    /// schedule change or stop.
    /// </summary>
    private object synchronizeRemoteDbLock = new object();
    // Counts the schedule changes pulsed on synchronizeRemoteDbLock, so the synchronizer can tell
    // that one came after it read the next synchronization time.
    private int synchronizationsScheduled;
    /// <summary>
    /// Serializes SoftStart and SoftStop; the coordinator also holds it while it starts the two
    /// worker threads.
    /// </summary>
    private object startStopLock = new object();
    private object workingStateLock = new object();
    /// <summary>
    /// Makes concurrent ScanFileSystem calls run one after another.
    /// </summary>
    private object scanFileSystemLock = new object();
    /// <summary>
    /// Taken with TryEnter so a second concurrent ProcessFiles fails at once instead of queuing.
    /// </summary>
    private object processFilesLock = new object();

    #endregion 

    #region constructor & destructor & setter

    public WatcherLibrary() { }

    /// <summary>
    /// Calls Dispose so the database, remoting interface and mutex are released when the object is
    /// collected without Dispose having been called.
    /// </summary>
    ~WatcherLibrary() {
      Dispose();
    }

    /// <summary>
    /// Sets helpers before the Db setter so the logging at the end has a target; the setter assigns
    /// helpers again from the same database.
    /// </summary>
    public WatcherLibrary(FileUpdateInterface db) : this() {
      this.helpers = db.HelperInterface;
      this.Db = db;//setter sets mutex too
      helpers.LogError("Info: Watcher Library constructor", true);
    }

    // get and set:
    public FileUpdateInterface Db {
      get { return db; }
      // Each assignment creates a new mutex named from the database's product version. If the
      // version has no value, the setter throws InvalidOperationException after db and helpers
      // have already been replaced.
      set {
        this.db = value;
        this.helpers = db.HelperInterface;
        ProductVersion productVersion;
        if (!db.NullableProductVersion.HasValue) {
          throw new InvalidOperationException();
        }
        productVersion = db.NullableProductVersion.Value;
        string mutexName = String.Format(mutexNameFormat, productVersion.MajorVersion, productVersion.MinorVersion);
        this.mutex = new Mutex(false, mutexName);
        helpers.LogError("Info: Watcher Library constructor", true);
      }
    }


    public string GetWatcherServiceName() {
      return "BradaBex";
    }

    public string GetWatcherServiceDisplayName() {
      return "TelveVo eCat Indexer";
    }

    public string GetWatcherServiceDescription() {
      return "Indexes TelveVo simulation model files. " 
        + "Disabling this service forces 3D family applications to index simulation models on run-time. "
        + "Unindexed model files are not accessible.";
    }

    public void RegisterApplicationForRestart() {
      helpers.RegisterApplicationForRestart("");
    }
    #endregion

    #region public methods

    /// <summary>
    /// Two marker files in the model database directory switch verbose logging. verboseoff.txt is
    /// checked second, so logging ends up off when both files exist, and the setting is left
    /// unchanged when neither exists. Errors are logged and do not stop the start.
    /// </summary>
    private void SetVerbose() {
      try {
        string p = Path.Combine(db.GetModelDbDir(), "verbose.txt");
        if (File.Exists(p)) {
          helpers.VerboseLogging = true;
        }
        string p2 = Path.Combine(db.GetModelDbDir(), "verboseoff.txt");
        if (File.Exists(p2)) {
          helpers.VerboseLogging = false;
        }
        helpers.LogError("Info: Setting verbose: " + helpers.VerboseLogging + " from paths " + p + ", " + p2, true);
      } catch (Exception e) {
        helpers.LogError(e);
      }
    }

    /// <summary>
    /// Resets the coordinator and working state, makes sure the database is initialized, and
    /// prepares per-start state. It throws when no database is set, and returns false when the
    /// database still reports uninitialized after assigning a null product version. The remoting
    /// interface and database listener are created only on the first successful call and are reused
    /// on later restarts. filesTouched is replaced on every call.
    /// </summary>
    private bool Initialize() {
      bool success = false;
      workerCoordinatorThread = null;
      workingState = WatcherWorkingState.Idle;
      if (db == null) {
        helpers.LogError("WatcherLibrary.Initialize db not set.");
        throw new Exception("Db is not set.");
      }
      if (!db.IsInitialized) {
        try {
          // Assigns a null product version; IsInitialized is checked again just below.
          db.NullableProductVersion = default(ProductVersion?);
        } catch (Exception e) {
          helpers.LogError("WatcherLibrary.Initialize new Db", e);
        }
      }
      if (db != null && db.IsInitialized) {
        helpers.LogError("Info: WatcherLibrary.Initialize: Db initialization ok.", true);
        SetVerbose();
        try {
          filesTouched = new Dictionary<string, FileTouch>();
          if (remotingInterface == null) {
            remotingInterface = new WatcherRemoter(this, helpers);
            watcherDbListener = new WatcherDbListener(remotingInterface);
            db.AddListener(watcherDbListener);
          }
          success = true;
        } catch (Exception e) {
          success = false;
          helpers.LogError("WatcherLibrary.Initialize after db init.", e);
        }
      } else {
        helpers.LogError("Info: WatcherLibrary.Initialize: Db initialization failed.", true);
      }
      helpers.LogError("Info: WatcherLibrary.Initialize: returns: " + success, true);
      return success;
    }

    /// <summary>
    /// Schedules in the database first, then bumps the counter and pulses, so a synchronizer that
    /// wakes reads the new schedule and one about to wait sees the changed counter.
    /// </summary>
    internal bool SynchronizeRemoteDb(int pathId) {
      bool value = db.ScheduleRemoteDbSynchronization(pathId);
      lock (synchronizeRemoteDbLock) {
        synchronizationsScheduled++;
        Monitor.PulseAll(synchronizeRemoteDbLock);
      }
      return value;
    }

    /// <summary>
    /// Blocks until abortHandle (index 0) or the mutex (index 1) is signalled. WaitAny returns the
    /// lowest signalled index, so a stop request wins when both are ready. It returns false when
    /// the mutex is already held by this instance or when stopped. The whole wait happens under
    /// sharedMutexLock, so ReleaseMutex from another thread blocks until this returns.
    /// </summary>
    private bool AcquireMutex() {
      bool result = false;
      lock (sharedMutexLock) {
        if (!mutexAcquired && mutex != null) {
          bool loop = true;
          while (loop) {
            loop = false;
            try {
              WaitHandle[] waitHandles = { abortHandle, mutex };
              int sig = WaitHandle.WaitAny(waitHandles);
              if (sig == 1) {
                mutexAcquired = true;
                result = true;
              } else { // abort
                result = false;
              }
            } catch (AbandonedMutexException) { // previous instance of this same mutex didn't release it
              // WaitAny throws when it gets a mutex whose owner ended without releasing it, so the
              // wait is repeated.
              loop = true; // fine
            } catch (ThreadAbortException) { } catch (Exception e) {         // fine, wake up normally (Abort did this)
              helpers.LogError("WatcherLibrary.AcquireMutex", e);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Errors from Mutex.ReleaseMutex are swallowed and mutexAcquired is cleared in any case. A
    /// second call finds the flag false and does nothing, which the coordinator relies on when it
    /// releases in both its inner and outer finally.
    /// </summary>
    private void ReleaseMutex() {
      lock (sharedMutexLock) {
        try {
          if (mutex != null && mutexAcquired) {
            // We can release Mutex multiple times:
            // Notice that services can receive many start and stop messages as user may type services.msc on and off
            // possibly stopping one instance and starting another rapidly.
            // This also results in shutting down application at same time as starting it.
            try {
              mutex.ReleaseMutex();
            } catch (Exception) { }
          }
        } finally {
          mutexAcquired = false;
        }
      }
    }

    /// <summary>
    /// The outer loop restarts the inner loop after an exception. Crashes are counted in 30 s
    /// windows that begin at the first crash of a window. Crashes at 0, 5, 10, 15 and 20 s reach 5
    /// and end the thread. A crash 31 s after the window began resets the count to 1.
    /// </summary>
    private void SynchronizeRemoteDbs() {
      DateTime? lastException = null;
      int immediateCrashes = 0;
      if (!synchronizerThreadAbortRequest) {
        while (!synchronizerThreadAbortRequest) {
          try {
            ReportThreadId("Info: WatcherLibrary.SynchronizeRemoteDbs");
            while (!synchronizerThreadAbortRequest) {
              // Read before the next time so a schedule change made after that read is detected
              // before waiting.
              int scheduled = synchronizationsScheduled;
              DateTime nextSync = db.GetNextSynchronizationTime();
              int remainingMilliSeconds;
              // MaxValue means nothing is scheduled; the thread then waits until a pulse arrives.
              if (nextSync == DateTime.MaxValue) {
                remainingMilliSeconds = int.MaxValue;
              } else {
                DateTime now = DateTime.Now;
                // A time 1.5 s ahead gives 1500 ms. A past time gives zero or less, so the code
                // skips the wait and synchronizes at once.
                remainingMilliSeconds = (int)(nextSync - now).TotalMilliseconds;
              }
              if (remainingMilliSeconds > 0) {
                lock (synchronizeRemoteDbLock) {
                  // A schedule change since the time was read was pulsed before this wait, so
                  // the time is read again instead.
                  if (!synchronizerThreadAbortRequest && scheduled == synchronizationsScheduled) {
                    if (remainingMilliSeconds == int.MaxValue) {
                      Monitor.Wait(synchronizeRemoteDbLock);
                    } else {
                      Monitor.Wait(synchronizeRemoteDbLock, remainingMilliSeconds);
                    }
                  }
                }
              }
              // Reached after a timeout, a pulse or no wait at all; db.SynchronizeRemoteDbs runs
              // in each case unless a stop was requested.
              if (!synchronizerThreadAbortRequest) {
                IndicateWorkInProgress(WatcherWorkingState.SynchronizingRemoteDb, true);
                db.SynchronizeRemoteDbs(ref synchronizerThreadAbortRequest);
                IndicateWorkInProgress(WatcherWorkingState.SynchronizingRemoteDb, false);
              }
            }
          } catch (ThreadAbortException e) {
            synchronizerThreadAbortRequest = true;
            helpers.LogError("WatcherLibrary.SynchronizeRemoteDbs thread abort.", e);
          } catch (Exception e) {
            helpers.LogError("WatcherLibrary.SynchronizeRemoteDbs crash.", e);
            if (!lastException.HasValue || (lastException.Value.AddSeconds(30) < DateTime.Now)) {
              immediateCrashes = 1;
              lastException = DateTime.Now;
            } else {
              immediateCrashes++;
            }
            if (immediateCrashes >= 5) {
              helpers.LogError("WatcherLibrary.SynchronizeRemoteDbs crashed 5 times within the last 30 seconds, aborting.");
              break;
            }
          } finally {
            // Clears the flag even after a crash, so a failed synchronization does not leave the
            // state reported as busy.
            IndicateWorkInProgress(WatcherWorkingState.SynchronizingRemoteDb, false);
          }
        }
      }
      helpers.LogError("Info: SynchronizeRemoteDbs ended.", true);
    }

    /// <summary>
    /// Builds a fresh watcher dictionary from the database rows, reading their id, url and
    /// fileExtensions columns. A row whose url gives no path or an absent directory is skipped. The
    /// watchers are created with events off; ProcessFiles enables them.
    /// </summary>
    private void AddWatchers() {
      lock (watchersLock) {
        watchers = new Dictionary<int, IdFileSystemWatcher>();
        DataTable paths = db.GetWatchedPaths();
        if (paths != null) {
          foreach (DataRow dr in paths.Rows) {
            int id = (int)dr["id"];
            string path = helpers.UrlToPath((string)dr["url"]);
            if (path != null && Directory.Exists(path)) {
              IdFileSystemWatcher watcher = new IdFileSystemWatcher() {
                InternalBufferSize = 65535, // max event buffer size
                Id = id,
                Path = path,
              };
              string extensions = helpers.NullOrString(dr["fileExtensions"]);
              watcher.Extensions = extensions; // Extensions must be set after Path
              // Every file raises events here; the handlers narrow them with watcher.IncludesFile.
              watcher.Filter = "*.*";
              watcher.NotifyFilter = NotifyFilters.CreationTime
                                         | NotifyFilters.LastWrite
                                         | NotifyFilters.FileName
                                         | NotifyFilters.DirectoryName
                                         | NotifyFilters.Attributes;
              // Subdirectories are watched too, so one watcher covers a whole tree under its root.
              watcher.IncludeSubdirectories = true;
              watcher.Changed += new FileSystemEventHandler(watcher_Changed);
              watcher.Created += new FileSystemEventHandler(watcher_Created);
              watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
              watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
              watcher.Error += new ErrorEventHandler(watcher_Error);
              watchers.Add(watcher.Id, watcher);
              helpers.LogError("Info: Created watcher for path " + path, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs StartSync on a background thread so the caller returns immediately.
    /// </summary>
    public void StartAsync() {
      Thread t = new Thread(StartSync);
      t.IsBackground = true;
      t.Start();
    }

    public void StartSync() {
      SoftStart();
      // This waits at most 20 × 100 ms = 2 s for remoting to report initialization, then returns
      // regardless. After a failed start there is no remoting to wait for; IsRunning tells.
      for (int i = 0; remotingInterface != null && !(remotingInterface.SuccessfullyInitialized) && i < 20; i++) {
        Thread.Sleep(100);
      }
    }

    /// <summary>
    /// Holds the mutex for as long as its worker threads run, so of two instances of the same
    /// version only one processes files. The other waits in AcquireMutex until the first releases
    /// the mutex or its own stop sets abortHandle. After the mutex is taken, it starts both workers
    /// under startStopLock and then joins them. The mutex is released in both finally blocks, and
    /// the second release does nothing.
    /// </summary>
    internal void WorkerCoordinatorThread() {
      Thread processFilesThread = null;
      Thread synchronizeRemoteDbsThread = null;
      try {
        if (AcquireMutex()) {
          try {
            // SoftStop holds startStopLock while it waits for this thread, so the wait for the lock
            // gives up once SoftStop has asked to abort.
            while (!Monitor.TryEnter(startStopLock, monitorLockWaitSleep)) {
              if (workerThreadAbortRequest) {
                return;
              }
            }
            try {
              processFilesThread = new Thread(ProcessFiles);
              processFilesThread.IsBackground = true;
              processFilesThread.Start();
              helpers.LogError("Info: Start: ProcessFiles start called.", true);
              synchronizeRemoteDbsThread = new Thread(SynchronizeRemoteDbs);
              synchronizeRemoteDbsThread.IsBackground = true;
              synchronizeRemoteDbsThread.Start();
            } finally {
              Monitor.Exit(startStopLock);
            }
            helpers.LogError("Info: Start: SynchronizeRemoteDbs start called.", true);
            // start thread can return from start here, but thread is run in background
            // I don't know, why "background" thread prevents program close, if 
            // threads do not end with program.
            processFilesThread.Join();
            synchronizeRemoteDbsThread.Join();
          } catch (ThreadAbortException) {
            // Waits for both workers before the mutex is released in the finally below.
            JoinOrAbortThread(processFilesThread, 2000);
            JoinOrAbortThread(synchronizeRemoteDbsThread, 2000);
          } catch (Exception e) {
            helpers.LogError("WorkerCoordinatorThread inner", e);
          } finally {
            synchronizeRemoteDbsThread = null;
            processFilesThread = null;
            ReleaseMutex();
          }
        }
      } catch (Exception e) {
        helpers.LogError("WorkerCoordinatorThread outer", e);
      } finally {
        ReleaseMutex();
      }
    }

    /// <summary>
    /// Under startStopLock, it returns true at once when already running and otherwise starts
    /// fresh. The abort flags are cleared before Initialize so the new threads do not exit
    /// immediately. abortHandle is reset so a signal left from an earlier stop does not end
    /// AcquireMutex at once. running is set only when Initialize succeeds.
    /// </summary>
    internal bool SoftStart() {
      bool result;
      lock (startStopLock) {
        if (!IsRunning()) {
          workerThreadAbortRequest = false;
          synchronizerThreadAbortRequest = false;
          helpers.LogError("Info: Start() begins.", true);
          if (Initialize()) {
            abortHandle.Reset();
            // Processing of files started here:
            workerCoordinatorThread = new Thread(WorkerCoordinatorThread);
            workerCoordinatorThread.IsBackground = true;
            workerCoordinatorThread.Start();
            helpers.LogError("Info: Start: WorkerCoordinatorThread start called.", true);
            helpers.LogError("Info: WatcherLibrary Started.", true);
            result = true;
          } else {
            helpers.LogError("Info: WatcherLibrary Failed to start.");
            result = false;
          }
          if (result) {
            running = true;
          }
        } else { // already running 
          result = true;
        }
      }
      return result;
    }

    /// <summary>
    /// Waits up to waitTime ms and then, if the thread is still alive, waits with no limit, so a
    /// normal return means the thread has ended. It returns false when Join throws
    /// ThreadStateException or ArgumentOutOfRangeException, or true for a null or finished thread.
    /// </summary>
    private bool JoinOrAbortThread(Thread t, int waitTime) {
      bool result = true;
      if (t != null && t.IsAlive) {
        try {
          if (t != null && t.IsAlive && !t.Join(waitTime)) {
            t.Join();
          }
        } catch (ThreadStateException e) {
          helpers.LogError(e);
          result = false;
        } catch (ArgumentOutOfRangeException e) {
          helpers.LogError(e);
          result = false;
        }
      }
      return result;
    }

    // getting stopped by user
    public void Stop() {
      SoftStop();
      // Dispose terminates the connection, so we note the user about 
      // calling Dispose after calling Stop.
      // Nothing returns anymore.
      Dispose();
      WatcherRemoter.StaticDispose(helpers);
    }

    // getting stoppedeither by the user or from Main:
    internal bool SoftStop() {
      bool result;
      lock (startStopLock) {
        if (IsRunning()) {
          try {
            result = true;
            workerThreadAbortRequest = true;
            synchronizerThreadAbortRequest = true;
            abortHandle.Set();
            // none should wait for this to free...hopefully...:
            if (filesTouched != null) {
              lock (filesTouched) {
                Monitor.PulseAll(filesTouched);
              }
            }
            if (synchronizeRemoteDbLock != null) {
              lock (synchronizeRemoteDbLock) {
                Monitor.PulseAll(synchronizeRemoteDbLock);
              }
            }
            JoinOrAbortThread(workerCoordinatorThread, 5000);
            // let it run in background if needed (it might wait for disk)
            abortHandle.Reset();
          } catch (ArgumentNullException e) {
            helpers.LogError(e);
            result = false;
          } catch (SynchronizationLockException e) {
            helpers.LogError(e);
            result = false;
          } finally {
            workerCoordinatorThread = null;
            running = false;
          }
          // Cleared only after the coordinator has been joined, since the workers poll these flags
          // to decide when to exit.
          workerThreadAbortRequest = false;
          synchronizerThreadAbortRequest = false;
          helpers.LogError("Info: WatcherLibrary Stopped.", true);
        } else { // not running 
          result = true;
        }
      }
      return result;
    }

    public bool IsRunning() {
      return running;
    }

    /// <summary>
    /// Waits at most 1 s for the lock and reports Idle when the lock cannot be taken in that time.
    /// </summary>
    public WatcherWorkingState WorkingState {
      get {
        WatcherWorkingState st = WatcherWorkingState.Idle;
        if (Monitor.TryEnter(workingStateLock, 1000)) {
          st = workingState;
          Monitor.Exit(workingStateLock);
        }
        return st;
      }
    }

    /// <summary>
    /// Turning a state on ORs its bit in, and turning it off masks only that bit out, so the other
    /// bits are kept. The remoting clients and the database are informed only on a change or on the
    /// first call; the database receives just whether any bit is set.
    /// </summary>
    private void IndicateWorkInProgress(WatcherWorkingState state, bool on) {
      WatcherWorkingState newState;
      bool changed;
      lock (workingStateLock) {
        if (on) {
          newState = workingState | state;
        } else {
          newState = workingState & ~state;
        }
        changed = workingState != newState;
        workingState = newState;
      }
      if (!workInProgressInformed || changed) {
        workInProgressInformed = true;
        if (remotingInterface != null) {
          remotingInterface.InformWatcherWorkingState(workingState);
        }
        if (db != null) {
          db.SetWatcherWorkInProgress(workingState != WatcherWorkingState.Idle);
        }
      }
    }

    private void ReportThreadId(String message) {
      try {
        helpers.LogError(message + " ManagedThreadId: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);
      } catch (Exception e) {
        helpers.LogError("WatcherLibrary.ReportThreadId", e);
      }
    }


    public bool ScanFileSystem(bool logTouchesAsErrors, bool fromInitializer) {
      // The dummy abort flag is never set, so the scan runs to the end.
      bool dummy = false;
      return ScanFileSystem(logTouchesAsErrors, fromInitializer, ref dummy);
    }
    /// <summary>
    /// A parameterless overload usable as a thread start.
    /// </summary>
    public void ScanFileSystemForThreadStart() {
      bool dummy = false;
      ScanFileSystem(false, false, ref dummy);
    }
    /// <summary>
    /// Compares each watched root's database image with a disk scan and queues every file
    /// ScanResult.TouchedFiles reports, using tick 0 so the touch passes the quarantine on the next
    /// round. It runs only when called from ProcessFiles' initial step or while processing is
    /// initialized, and otherwise returns false. It returns true when any root had touched files.
    /// It enables events for roots that exist and disables them for missing ones. ProcessFiles is
    /// pulsed once at the end.
    /// </summary>
    public bool ScanFileSystem(bool logTouchesAsErrors, bool fromInitializer, ref bool abort) {
      bool result = false;
      if (fromInitializer || processFilesInitialized) {
        lock (scanFileSystemLock) {
          if (logTouchesAsErrors) {
            helpers.LogError("ScanFileSystem verification starts.");
          }
          bool touched = false;
          Scanner scanner = new Scanner(helpers);
          foreach (IdFileSystemWatcher watcher in watchers.Values) {
            // The abort flag is checked between each costly step so a stop does not wait for a
            // full scan.
            if (abort) {
              break;
            }
            if (Directory.Exists(watcher.Path)) {
              watcher.EnableRaisingEvents = true;
              Dictionary<string, DateTime> database = db.GetDbFileSystemImage(watcher.Id);
              if (abort) {
                break;
              }
              Dictionary<string, DateTime> filesystem = scanner.Scan(watcher.Path, watcher.SearchPatterns);
              if (abort) {
                break;
              }
              List<string> files = ScanResult.TouchedFiles(database, filesystem);
              if (abort) {
                break;
              }
              result = result || files.Count > 0;
              foreach (string file in files) {
                lock(filesTouched) {
                  filesTouched[file] = new FileTouch(file, watcher.Id, 0, WatcherChangeTypes.All);
                }
                helpers.LogError("Info: File touched since last run. " + file, !logTouchesAsErrors);
                touched = true;
                if (abort) {
                  break;
                }
              }
            } else {
              watcher.EnableRaisingEvents = false;
            }
          }
          if (logTouchesAsErrors) {
            helpers.LogError("ScanFileSystem verification ends.");
          }
          if (touched) {
            lock (filesTouched) {
              Monitor.PulseAll(filesTouched);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Normalizes each path with GetFullPath and assigns it to the first enabled watcher whose root
    /// is a case-insensitive prefix and that includes the file; unmatched paths are dropped. A path
    /// already queued keeps its existing entry and tick. New entries get the current tick and wait
    /// the full quarantine. Example: two paths, only one under a watched root with an included
    /// extension, give c = 1 and one new entry.
    /// </summary>
    public void NotifyFilesChanged(string[] localPaths) {
      string[] paths = new string[localPaths.Length];
      int[] ids = new int[localPaths.Length];
      int c = 0;
      int now = Environment.TickCount;
      bool touched = false;
      lock (watchersLock) {
        foreach (string lp in localPaths) {
          string nfp = Path.GetFullPath(lp);
          string lower = nfp.ToLowerInvariant();
          foreach (IdFileSystemWatcher watcher in watchers.Values) {
            if (lower.StartsWith(watcher.Path.ToLowerInvariant()) && watcher.IncludesFile(nfp) && watcher.EnableRaisingEvents) {
              paths[c] = nfp;
              ids[c] = watcher.Id;
              c++;
              break;
            }
          }
        }
      }
      lock(filesTouched) {
        for (int i=0; i<c; i++) {
          if (!filesTouched.ContainsKey(paths[i])) {
            filesTouched[paths[i]] = new FileTouch(paths[i], ids[i], now, WatcherChangeTypes.Changed);
            touched = true;
          }
        }
        if (touched) {
          Monitor.PulseAll(filesTouched);
        }
      }
    }


    // This thread function fires off for every file creation or change event
    // Because several events can present the creation of one file or one change,
    // We need to wait for some milliseconds to pass for each candidate to make 
    // sure all events that might belong to the same action have come and passed.
    // We store each handled file into the guarantineDictionary and not
    // allow repeated processing of them based on a (short) timeout.
    private void ProcessFiles() {
      // Each pass of the outer loop initializes the processing state from scratch. After a crash,
      // the loop reruns that initialization unless a stop was requested.
      if (!workerThreadAbortRequest) {
        remotingInterface.Initialize(ref workerThreadAbortRequest);
        while (!workerThreadAbortRequest) {
          if (Monitor.TryEnter(processFilesLock)) {
            try {
              ReportThreadId("Info: WatcherLibrary.ProcessFiles");
              // Pending path deletions and updates are applied before watching starts, and a
              // successful update pulses the synchronizer to read the schedule again.
              if (!db.RemovePathsMarkedForDeletion()) {
                helpers.LogError("RemovePathsMarkedForDeletion failed.");
              }
              if (!db.UpdatePathsMarkedForUpdate()) {
                helpers.LogError("UpdatePathsMarkedForUpdate failed.");
              } else {
                lock (synchronizeRemoteDbLock) {
                  synchronizationsScheduled++;
                  Monitor.PulseAll(synchronizeRemoteDbLock);
                }
              }
              lock (filesTouched) {
                // Emptied because the full scan below queues every file that differs from the
                // database.
                filesTouched.Clear();
              }
              remotingInterface.RefreshClients();
              AddWatchers();
              lock (watchersLock) {
                foreach (FileSystemWatcher w in watchers.Values) {
                  w.EnableRaisingEvents = true;
                  helpers.LogError("Info: Started watching " + w.Path, true);
                }
              }
              IndicateWorkInProgress(WatcherWorkingState.ProcessingFiles, true);
              // Passes fromInitializer true because processFilesInitialized is still false at this
              // point.
              ScanFileSystem(false, true, ref workerThreadAbortRequest);
              List<FileTouch> toProcess = new List<FileTouch>();
              List<FileTouch> touchesHandled = new List<FileTouch>();
              // From here on, ScanFileSystem calls from watcher errors and other callers are
              // allowed.
              processFilesInitialized = true;
              while (!workerThreadAbortRequest) {
                bool waitingForEvents = false;
                lock (filesTouched) {
                  if (filesTouched.Count == 0) {
                    // The static flag is true while the queue is empty and false while touches are
                    // pending.
                    flagUpdate = true;
                    waitingForEvents = true;
                    IndicateWorkInProgress(WatcherWorkingState.ProcessingFiles, false);
                    // The wait ends on PulseAll from the watcher handlers, NotifyFilesChanged,
                    // ScanFileSystem or SoftStop. The Download flag is cleared before waiting so
                    // clients see an idle state. The abort flag is read again under the lock, since
                    // a SoftStop that pulsed before this thread took the lock wakes nobody.
                    if (!workerThreadAbortRequest) {
                      Monitor.Wait(filesTouched);
                    }
                  } else {
                    flagUpdate = false;
                  }
                }
                // Sleeps only after a round that found work; after a wait the entries are examined
                // at once.
                if (!waitingForEvents) {
                  //Sleep some to make it possible to gather all changes and remove duplicate ones per guarantine timing:
                  Thread.Sleep(fileUnaccessedGuarantineTime);
                }
                // TryEnter does not wait, so when a handler holds the lock the round is skipped
                // and the loop runs again.
                if (!workerThreadAbortRequest && Monitor.TryEnter(filesTouched)) {
                  Exception ex = null;
                  try {
                    helpers.LogError("Info: Monitor.TryEnter(filesTouched).", true);
                    if (filesTouched.Count != 0) {
                      IndicateWorkInProgress(WatcherWorkingState.ProcessingFiles, true);
                    }
                    int now = Environment.TickCount;
                    toProcess.Clear();
                    touchesHandled.Clear();
                    foreach (KeyValuePair<string, FileTouch> kv in filesTouched) {
                      FileTouch ft = kv.Value;
                      // Only touches older than the quarantine are taken. A touch at tick 10000 is
                      // processed once now exceeds 10500, and later events for the same path push
                      // it back. Scan touches use tick 0, so they pass on the first round. The ticks
                      // are compared by their difference, which stays right when the tick count
                      // turns negative after 24.9 days of uptime.
                      if (ft.Tick == 0 || now - ft.Tick > fileUnaccessedGuarantineTime) { // remove duplicate events and give file time to settle, if not recently changed
                        helpers.LogError("Info: toProcess.Add " + ft.Path, true);
                        toProcess.Add(ft);
                      } else {
                        helpers.LogError("Info: no toProcess.Add " + ft.Path, true);
                      }
                    }
                  } catch (Exception e) {
                    ex = e;
                  } finally {
                    // The lock is released before any captured exception is rethrown; the rethrow
                    // reaches the outer catch, which logs it before the outer loop restarts.
                    Monitor.Exit(filesTouched);
                    if (ex != null) {
                      throw ex;
                    }
                  }
                  // Touches are handled outside the filesTouched lock so the event handlers can
                  // keep queuing while the database works.
                  foreach (FileTouch ft in toProcess) {
                    if (workerThreadAbortRequest) {
                      helpers.LogError("Info: ToProcess loop: workerThreadAbortRequest", true);
                      break;
                    }
                    lock (watchersLock) {
                      // A touch whose root was removed or disabled is dropped without processing.
                      if (watchers.ContainsKey(ft.RootId) && watchers[ft.RootId] != null && watchers[ft.RootId].EnableRaisingEvents) {
                        helpers.LogError("Info: Started processing: " + ft.Path, true);
                        bool handled;
                        try {
                          FileProcessing result = db.FileTouched(ft.RootId, ft.Path);
                          // Any result other than Failed counts as handled.
                          handled = (result != FileProcessing.Failed);
                        } catch (PathMarkedForDeletionException e) {
                          helpers.LogError(String.Format("WatcherLibrary.ProcessFiles: {0}, {1}", ft.RootId.ToString(), ft.Path), e, true);
                          // The root is being deleted, so its watcher stops raising events and the
                          // touch is dropped.
                          watchers[ft.RootId].EnableRaisingEvents = false;
                          handled = true;
                        }
                        if (handled) {
                          touchesHandled.Add(ft);
                        } else if (workerThreadAbortRequest) {
                        } else {
                          helpers.LogError(String.Format("WatcherLibrary.ProcessFiles db.FileTouched failed: {0}, {1}", ft.RootId.ToString(), ft.Path), true);
                          // The failed touch stays queued and is retried on a later round after
                          // this pause.
                          Thread.Sleep(5000); // try again, if db error (network?)
                        }
                        helpers.LogError("Info: Processing ended: " + ft.Path, true);
                      } else {
                        helpers.LogError("Info: ToProcess loop: !EnableRaisingEvents", true);
                        // remove anyway, since we can get touches from monitoring as well as filetouched library calls
                        touchesHandled.Add(ft);
                      }
                    }
                  }
                  if (!workerThreadAbortRequest) {
                    lock (filesTouched) {
                      foreach (FileTouch ft in touchesHandled) {// from filesTouched
                        // A touch that was replaced during processing has a different tick and
                        // stays queued for another pass.
                        if (filesTouched.ContainsKey(ft.Path) && filesTouched[ft.Path].Tick == ft.Tick) { // entry was not replaced in the meanwhile
                          filesTouched.Remove(ft.Path);
                        }
                      }
                    }
                  }
                }
              }
            } catch (ThreadAbortException e) {
              // log only if abort was requested, as other errors can create too much log input
              workerThreadAbortRequest = true;
              helpers.LogError("WatcherLibrary.ProcessFiles thread abort.", e);
            } catch (Exception e) {
              helpers.LogError("WatcherLibrary.ProcessFiles crash", e);
            } finally {
              // Stops other callers from scanning, and disposes and empties the watchers, so the
              // next pass starts with none.
              processFilesInitialized = false;
              Monitor.Exit(processFilesLock);
              lock (watchersLock) {
                if (watchers != null) {
                  foreach (FileSystemWatcher w in watchers.Values) {
                    w.Dispose();
                  }
                  watchers.Clear();
                }
              }
            }
          } else {
            throw new Exception("Two threads trying to run ProcessFiles simultaneously.");
          }
        }
      }
      helpers.LogError("Info: ProcessFiles ended.", true);
    }

    # endregion 

    #region private event callbacks

    // Notice these overrides don't catch all events. Some have changed signature 
    // if more than one file is affected:
    private void watcher_Created(object sender, FileSystemEventArgs e) {
      try {
        IdFileSystemWatcher watcher = sender as IdFileSystemWatcher;
        if (Directory.Exists(e.FullPath)) {
          // A directory moved or copied in raises one event: its files are added one by one.
          foreach (string src in helpers.GetFiles(e.FullPath, true, watcher.SearchPatterns)) {
            watcher_Created(sender, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(src), Path.GetFileName(src)));
          }
        } else if (watcher.IncludesFile(e.FullPath)) {
          lock(filesTouched) {
            filesTouched[e.FullPath] = new FileTouch(e.FullPath, watcher.Id, Environment.TickCount, e.ChangeType);
            Monitor.PulseAll(filesTouched);
          }
          helpers.LogError("Info: File added " + e.FullPath, true);
        }
      } catch (Exception c) {
        helpers.LogError("watcher_Created", c);
      }
    }

    /// <summary>
    /// Several Changed events for one write collapse into one entry, and each new event moves its
    /// tick forward.
    /// </summary>
    private void watcher_Changed(object sender, FileSystemEventArgs e) {
      try {
        IdFileSystemWatcher watcher = sender as IdFileSystemWatcher;
        if (watcher.IncludesFile(e.FullPath)) {
          lock (filesTouched) {
            filesTouched[e.FullPath] = new FileTouch(e.FullPath, watcher.Id, Environment.TickCount, e.ChangeType);
            Monitor.PulseAll(filesTouched);
          }
          helpers.LogError("Info: File changed " + e.FullPath, true);
        }
      } catch (Exception c) {
        helpers.LogError("watcher_Changed", c);
      }
    }

    /// <summary>
    /// The deleted directory can no longer be examined on disk, so helpers.LooksLikeDirectory
    /// decides from the path. The database then lists the files that were under it, and each is
    /// sent back through this handler as a file deletion.
    /// </summary>
    private void watcher_Deleted(object sender, FileSystemEventArgs e) {
      try {
        IdFileSystemWatcher watcher = sender as IdFileSystemWatcher;
        if (helpers.LooksLikeDirectory(e.FullPath)) {
          // this event will not notice files below the directory that is removed
          // We need to go thru the db and generate specific file removal events for
          // all the omitted files
          string[] paths = db.GetFilePathsUnderPath(e.FullPath);
          if (paths != null) {
            foreach (var p in paths) {
              if (p != null) {
                string dir = Path.GetDirectoryName(p);
                string name = Path.GetFileName(p);
                FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Deleted, dir, name);
                watcher_Deleted(sender, args);
              }
            }
          }
        } else {
          if (watcher.IncludesFile(e.FullPath)) {
            lock (filesTouched) {
              filesTouched[e.FullPath] = new FileTouch(e.FullPath, watcher.Id, Environment.TickCount, e.ChangeType);
              Monitor.PulseAll(filesTouched);
            }
            helpers.LogError("Info: File deleted " + e.FullPath, true);
          }
        }
      } catch (Exception c) {
        helpers.LogError("watcher_Deleted", c);
      }
    }

    /// <summary>
    /// For a renamed directory, each file now under it is sent back through this handler as a file
    /// rename with the old prefix swapped in. Renaming d:\aa\old to d:\aa\new makes d:\aa\new\x.txt
    /// give directory d:\aa\, name new\x.txt and oldName old\x.txt. For a file, the old and new
    /// paths are each queued only when included, so renaming to an excluded extension queues only
    /// the old path.
    /// </summary>
    private void watcher_Renamed(object sender, RenamedEventArgs e) {
      try {
        IdFileSystemWatcher watcher = sender as IdFileSystemWatcher;

        if (Directory.Exists(e.FullPath)) {
          List<string> filePaths = helpers.GetFiles(e.FullPath, true, watcher.SearchPatterns);
          foreach (string src in filePaths) {
            string dest = e.OldFullPath + src.Substring(e.FullPath.Length);
            string directory = e.FullPath.Substring(0, e.FullPath.Length - e.Name.Length);
            string name = src.Substring(directory.Length);
            string oldName = dest.Substring(directory.Length);
            // From: path: d:\aa\document.txt oldPath: d:\aa\documentOld.txt fullPath:d:\aa\document.txt
            // To:   path:       document.txt oldPath:      documentOld.txt fullPath:        document.txt
            RenamedEventArgs args = new RenamedEventArgs(WatcherChangeTypes.Renamed, directory, name, oldName);
            watcher_Renamed(sender, args);
          }
        } else {
          if (watcher.IncludesFile(e.OldFullPath)) {
            lock(filesTouched) {
              filesTouched[e.OldFullPath] = new FileTouch(e.OldFullPath, watcher.Id, Environment.TickCount, e.ChangeType);
              Monitor.PulseAll(filesTouched);
            }
            helpers.LogError("Info: File deleted " + e.OldFullPath, true);
          }
          if (watcher.IncludesFile(e.FullPath)) {
            lock(filesTouched) {
              filesTouched[e.FullPath] = new FileTouch(e.FullPath, watcher.Id, Environment.TickCount, e.ChangeType);
              Monitor.PulseAll(filesTouched);
            }
            helpers.LogError("Info: File added " + e.FullPath, true);
          }
        }
      } catch (Exception c) {
        helpers.LogError("watcher_Renamed", c);
      }
    }

    /// <summary>
    /// Rescans everything because events may have been lost. The scan uses ProcessFiles' abort flag
    /// and does nothing until processing is initialized.
    /// </summary>
    private void watcher_Error(object sender, ErrorEventArgs e) {
      helpers.LogError("watcher_Error", e.GetException());
      // In case f additional errors there might be files that have changed without we notice:
      try {
        ScanFileSystem(false, false, ref workerThreadAbortRequest);
      } catch (Exception c) {
        helpers.LogError("watcher_Error", c);
      }
    }

    #endregion

    #region internal methods

    internal string[] GetClientRemoteUrls() {
      return db.GetWatcherClients();
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Runs three independent steps, each guarded so a failure in one does not skip the rest. The
    /// listener is removed before the database is disposed. db, remotingInterface and mutex are set
    /// to null, so a later call such as the finalizer's skips those steps.
    /// </summary>
    public void Dispose() {
      try {
        if (db != null) {
          if (watcherDbListener != null) {
            db.RemoveListener(watcherDbListener);
          }
          db.Dispose();
          db = null;
        }
      } catch (Exception c) {
        helpers.LogError("WatcherLibrary.Dispose1", c);
      }
      try {
        if (remotingInterface != null) {
          remotingInterface.Dispose();
          remotingInterface = null;
        }
      } catch (Exception c) {
        helpers.LogError("WatcherLibrary.Dispose2", c);
      }
      if (mutex != null) {
        if (mutexAcquired) {
          try {
            mutex.ReleaseMutex();
          } catch (Exception) { }
        }
        try {
          mutex.Close();
        } catch (Exception) { }
        mutex = null;
      }
    }

    #endregion


    /// <summary>
    /// Restarts the library so AddWatchers reads the new path configuration; the remoting interface
    /// from the first start is reused.
    /// </summary>
    public void PathConfigurationChanged() {
      SoftStop();
      SoftStart();
    }

    /// <summary>
    /// Static, so every instance in the process shares this one flag, which ProcessFiles writes.
    /// </summary>
    public static bool flagUpdate = true;

    internal void RemoveWatcherClientFromDb(string clientUrl) {
      db.RemoveWatcherClient(clientUrl);
    }

    private void ShutDownWatcher(int pathId) {
    }
  }
}
