/*
 * Links the user control to a separate watcher process over .NET remoting IPC, in both directions.
 * Init registers an IPC server channel named after a fresh GUID and marshals this object under
 * that name, so the watcher can call back Refresh, AttributesChanged and
 * InformWatcherWorkingState, which forward to the EcatUserControl. DbInit must come after Init: it
 * finds the watcher through URLs from Consts and registers this object's URI with the watcher and
 * with the database. Outgoing calls check `initialized` and log exceptions rather than throw them.
 * Dispose unregisters the channel and removes the URI from the database.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace TelveVo.EcatUi
{
    [ComVisible(false)]
    public class WatcherRemotingClient : MarshalByRefObject, WatcherRemotingClientInterface, IDisposable
    {
        private EcatUserControl ecatUc = null;
        private EcatDbInterface db = null;

        private Guid channelGuid;
        private string myServerPortName;
        private string myServerChannelName;
        private string remotingObjectName;
        private IpcServerChannel serverChannel = null;
        private WatcherRemotingInterface watcher = null;

        /// <summary>
        /// Set only by Init, even when channel registration failed. It gates every call into the
        /// watcher.
        /// </summary>
        private bool initialized = false;

        public bool Initialized
        {
            get { return initialized; }
        }

        /// <summary>
        /// A null lease means the remoting lifetime manager never expires this marshaled object
        /// while the watcher holds a reference to it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void RescanFileSystem()
        {
			try
			{
				// Does nothing before Init or when InitClient found no watcher. Only
				// RemotingException is caught here; other exceptions reach the caller.
				if (this.watcher != null && this.initialized)
				{
					this.watcher.ScanFileSystem(true, false);
				}
			}
			catch (RemotingException er)
			{
				ecatUc.helpers.LogError("WatcherRemotingClient.RescanFileSystem", er);
			}
        }

        /// <summary>
        /// Let watcher program to synchronize remote db. This makes it possible
        /// to add/delete/modify items when no user interface is open.
        /// </summary>
        /// <returns>Has the synchronization been done?</returns>
        public bool SynchronizeRemoteDb(int id)
        {
            // Stays false when there is no watcher or the remote call fails.
            bool ret = false;
			try {
				if (this.watcher != null && this.initialized)
				{
					ret = this.watcher.SynchronizeRemoteDb(id);
				}
			}
			catch (RemotingException er)
			{
				ecatUc.helpers.LogError("WatcherRemotingClient.SynchronizeRemoteDb", er);
				ret = false;
			}
            return ret;
        }

        private string RemoteObjectUri
        {
            // Requires a registered serverChannel, because its first URL is indexed directly.
            get { return serverChannel.GetUrlsForUri(remotingObjectName)[0]; }
        }
        /// <summary>
        /// Create a new WatcherRemotingClient.
        /// </summary>
        /// <param name="ecatUc">EcatUserControl for which the WatcherRemothingClient is meant to.</param>
        public WatcherRemotingClient(EcatUserControl ecatUc)
        {
            // Only stores the control; Init and then DbInit must be called before the watcher can
            // be used.
            this.ecatUc = ecatUc;
        }

        /// <summary>
        /// Make the initialization that can be done without a database.
        /// </summary>
        internal void Init()
        {
            // Clears any earlier link before a new server is built, so the watcher and database
            // from a previous DbInit are dropped.
            db = null;
            watcher = null;
            serverChannel = null;
            InitServer();
            initialized = true;
        }

        /// <summary>
        /// Let the watcher client be linked to a database.
        /// </summary>
        /// <param name="db">Database for which the watcher client is meant to.</param>
        internal void DbInit(EcatDbInterface db)
        {
            // Must be assigned before InitClient, which builds the watcher URLs from db.
            this.db = db;

            InitClient();

            // Without a server channel there is no URI to hand to the database.
            if (serverChannel == null) return;
            lock (this.db)
            {
                db.AddWatcherClient(RemoteObjectUri);
            }
		}

        private void InitServer()
        {
            // One GUID gives the channel, the port and the object the same name, unique to each
            // instance, so several clients do not collide.
            this.channelGuid = Guid.NewGuid();
            this.remotingObjectName = "watcherRemotingObject_" + this.channelGuid.ToString();
            this.myServerChannelName = this.remotingObjectName;
            this.myServerPortName = this.remotingObjectName;

            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            // Low keeps deserialization on this channel to the restricted type set.
            provider.TypeFilterLevel = TypeFilterLevel.Low;

            Hashtable prop = new Hashtable();
            prop["name"] = this.myServerChannelName;
            prop["portName"] = this.myServerPortName;
            prop["connectionTimeout"] = 60000;

            try
            {
                // Set IpcChannel security for the Everyone group.
                SecurityIdentifier everyoneSid = new SecurityIdentifier("S-1-1-0");
                NTAccount everyoneAccount = (NTAccount)everyoneSid.Translate(typeof(NTAccount));
                prop["authorizedGroup"] = everyoneAccount.Value;
            }
            catch (Exception er)
            {
                // Failing to resolve the account name is only logged; channel creation still goes
                // ahead.
                ecatUc.helpers.LogError("Info: WatcherRemoter.InitServer principals", er);
            }

            serverChannel = null;
            try
            {
                serverChannel = new IpcServerChannel((string)prop["name"], (string)prop["portName"], provider);
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(serverChannel, false);
            }
            catch (System.Security.SecurityException er)
            {
                // Each failure leaves serverChannel null, so DbInit skips URI registration and
                // Dispose skips unregistering.
                serverChannel = null;
                ecatUc.helpers.LogError(er);
            }
            catch (RemotingException er)
            {
                // No server channel is possible since some other process has already registered
                // the server channel.
                serverChannel = null;
                ecatUc.helpers.LogError(er);
            }
            catch (ArgumentNullException er)
            {
                serverChannel = null;
                ecatUc.helpers.LogError(er);
            }

            // Runs even when the channel failed, publishing this object under remotingObjectName.
            System.Runtime.Remoting.RemotingServices.Marshal(this, remotingObjectName);
        }

        private void InitClient()
        {
			bool connected = false;
            // Up to 5 rounds over URL variants 1 to 3, with a 50 ms sleep after each failed try.
            // That is at most 15 attempts and 750 ms of sleep; success on variant 2 of round 1
            // breaks the inner loop and returns.
            for (int k = 0; k < 5; k++)
            {
                for (int i = 1; i <= 3; i++)
                {
                    try
                    {
                        string serverUrl = Consts.GetWatcherServerUrl(db, i);

                        // GetObject only builds a proxy. A missing service shows up when the proxy
                        // is first used, as an exception caught below.
                        watcher = (WatcherRemotingInterface)Activator.GetObject(typeof(WatcherRemotingInterface), serverUrl);
                        if (watcher != null && !watcher.Equals(null))
                        {
                            // Registers this object for callbacks, then shows the watcher's
                            // current state in the control.
                            watcher.AddWatcherClient2(this, RemoteObjectUri);
                            ecatUc.IndicateWatcherWorking(watcher.RequestWorkingState());
                        }
                        else
                        {
                            ecatUc.helpers.LogError("WatcherRemotingClient.InitClient Watcher remoting server not found.");
                        }
                        // Also set after the not-found branch, so a null proxy ends the retries
                        // after one log entry.
                        connected = true;
                    }
                    catch(ThreadAbortException)
                    {
                        // The runtime re-raises ThreadAbortException when this block ends, so the
                        // watcher is cleared and the abort goes on.
                        watcher = null;
                        break;
                    }
                    catch (RemotingException er)
                    {
                        // Clearing watcher makes the guarded calls skip it if every attempt fails.
                        watcher = null;
                        ecatUc.helpers.LogError("WatcherRemotingClient.InitClient. Service is probably not running.", er);
                    }
                    catch (Exception er)
                    {
                        watcher = null;
                        ecatUc.helpers.LogError("WatcherRemotingClient.InitClient", er);
                    }

                    if (connected) break;
					Thread.Sleep(50);
                }
                // When all rounds fail, the method returns quietly with watcher null.
                if (connected) return;
            }
		}

        public void InformWatcherWorkingState(WatcherWorkingState state)
        {
            // Called from the watcher process through the marshaled object; it only forwards to
            // the control.
            ecatUc.IndicateWatcherWorking(state);
        }

        public void Refresh()
        {
            ecatUc.RefreshEcatTree();
        }

        public void AttributesChanged()
        {
            ecatUc.AttributesChanged();
        }

        public void PathConfigurationChanged()
        {
			// Only `initialized` is checked; any exception from the call is logged and swallowed.
			if (this.initialized) {
				try {
					watcher.PathConfigurationChanged();
				}
				catch (Exception er) {
					ecatUc.helpers.LogError("WatcherRemotingClient.PathConfigurationChanged", er);
				}
			}
        }

		internal bool StartService() {
			// Returns the watcher's answer. It is false when Init has not run or the call threw.
			bool ret = false;
			if (this.initialized) {
				try {
					ret = watcher.Start();
				}
				catch (Exception er)
				{
					ecatUc.helpers.LogError("WatcherRemotingClient.StartService", er);
				}
			}
			return ret;
		}

		internal bool StopService() {
			// Same contract as StartService, but it asks the watcher to stop.
			bool ret = false;
			if (this.initialized) {
				try {
					ret = watcher.Stop();
				}
				catch (Exception er) {
					ecatUc.helpers.LogError("WatcherRemotingClient.StopService", er);
				}
			}
			return ret;
		}
		
        public void Dispose()
        {
            // Acts only when Init ran and a channel was registered. `initialized` is not reset
            // here.
            if (initialized)
            {
                if (serverChannel != null)
                {
                    try
                    {
                        // A failure to unregister is logged, and the database entry is still
                        // removed afterwards.
                        System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(serverChannel);
                    }
                    catch (Exception er)
                    {
                        ecatUc.helpers.LogError("WatcherRemotingClient.Dispose", er);
                    }

                    // ReferenceEquals avoids any overloaded equality on the database type and
                    // skips removal when DbInit never ran.
                    if (!System.Object.ReferenceEquals(db, null))
                    {
                        ((FileUpdateInterface)db).RemoveWatcherClient(RemoteObjectUri);
                    }
                }
            }
        }
    }
}
