/*
 * Serves the watcher's IPC endpoint and keeps the list of remote clients it calls back. Initialize
 * creates the client maps. InitServer then starts up to three IPC server channels, each on a
 * short-lived thread running CreateServerChannel, and each channel publishes a WatcherRemoterProxy
 * that forwards calls here. After that, clients stored in the database are reconnected. Requests
 * from clients reach WatcherLibrary under thisLock, while broadcasts go through InvokeClients
 * under clientLock, which drops clients that keep failing. Channel slots are static, so all
 * instances share them, and StaticDispose releases them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

using TelveVo.ModelDb.TypeLib;     // ModelDbIO


namespace TelveVo.WatcherLibrary
{
// ```````````````````````````````````````````````````````````````````````````````````````````````````
/// <summary>
/// The watcher and its clients communicates with inter process communication. The remoter class
/// implements the watcher end of the interface. Only one instance of the remoter ever communicates
/// with clients. The watcher library works behind the scene and can serve many databases
/// simultaneously. When clients request anything from the watcher, the library does not
/// know exactly which database the client intends to connect with. The watcher therefore checks
/// the request and directs it to the correct database. Watcher's service to client is called
/// WatcherLibrary
/// </summary>
class WatcherRemoter : WatcherRemotingInterface, IDisposable
{
    /// <summary>
    /// Signature of the per-client actions that InvokeClients applies to every registered client.
    /// data carries the optional argument, such as a boxed working state.
    /// </summary>
    private delegate void ClientInvokation(WatcherRemotingClientInterface client, Object data);

    /// <summary>
    /// A client is dropped once its failure count exceeds this value, that is, on its fourth
    /// RemotingException.
    /// </summary>
    private const int maxClientConnectionFailures = 3;
    /// <summary>
    /// Channel indexes run from 1 to this value, and the static arrays use index minus one.
    /// </summary>
    private const int channelCount = 3;

    /// <summary>
    /// Slot i holds the channel for index i+1, or null when that channel is not up. InitServer
    /// reads it after each try to see whether the try worked.
    /// </summary>
    private static IpcServerChannel[] serverChannels = new IpcServerChannel[channelCount];
    /// <summary>
    /// The proxy published on the matching channel, kept so it can be disconnected later.
    /// </summary>
    private static MarshalByRefObject[] channelRemotingObjects = new MarshalByRefObject[channelCount];

    private WatcherLibrary watcherLibrary;

    private bool successfullyInitialized;

    /// <summary>
    /// Keyed by client URI or URL. It is null until Initialize runs, which is why the broadcast
    /// methods check successfullyInitialized first.
    /// </summary>
    private Dictionary<string, WatcherRemotingClientInterface> clients;

    /// <summary>
    /// Counts RemotingExceptions per client since it was added. Adding or re-adding a client resets
    /// its count to zero.
    /// </summary>
    private Dictionary<string, int> clientConnectionFailures;

    private HelperInterface helpers;

    object thisLock = new object();

    /// <summary>
    /// Guards clients and clientConnectionFailures. Where both locks are held, clientLock is taken
    /// first and thisLock inside it, as in AddClientsFromDb and in InvokeClients through
    /// RemoveClientFromDb.
    /// </summary>
    object clientLock = new object();

    public bool SuccessfullyInitialized { get { return successfullyInitialized; } }

    // _______________________________________________________________________________________________
    public WatcherRemoter(WatcherLibrary lib, HelperInterface helpers)
    {
        // Clears the shared static slots so that InitServer treats every channel as not yet
        // created.
        for (int i = 0; i < channelCount; i++)
        {
            serverChannels[i] = null;
            channelRemotingObjects[i] = null;
        }

        this.helpers = helpers;
        this.watcherLibrary = lib;
    }

    // _______________________________________________________________________________________________
    internal bool Initialize(ref bool abort)
    {
        // Only an uninitialized remoter does the setup work; once it succeeds, later calls just
        // report the stored result. abort is passed by reference and read by InitServer between
        // tries, so the caller can cut the retries short.
        if (!successfullyInitialized)
        {
            lock (clientLock)
            {
                // Fresh maps are created before the server starts, so AddWatcherClient calls
                // arriving over the new channels have somewhere to go.
                clients = new Dictionary<string, WatcherRemotingClientInterface>();
                clientConnectionFailures = new Dictionary<string, int>();
            }

            if (InitServer(ref abort))
            {
                successfullyInitialized = true;
                helpers.LogError("Info: WatcherRemoter initialized: " + successfullyInitialized.ToString(), true);
                // Runs after successfullyInitialized is set, because the working-state broadcast
                // at its end is skipped otherwise.
                AddClientsFromDb();
                helpers.LogError("Info: WatcherRemoter AddClientsFromDb ok.", true);
            }
            else
            {
                successfullyInitialized = false;
                helpers.LogError("Info: WatcherRemoter initialized: " + successfullyInitialized.ToString(), true);
            }
        }

        if (!successfullyInitialized)
        {
            helpers.LogError("Error: WatcherRemoter was not initialized successfully.");
        }

        return successfullyInitialized;
    }

    // _______________________________________________________________________________________________
    /// <summary>
    /// Add nonconnected clients from database
    /// </summary>
    private void AddClientsFromDb()
    {
        lock (clientLock)
        {
            // URLs that fail are collected here and removed from the database after the loop.
            List<string> removeClientsFromDb = new List<string>();

            string[] clientRemoteUrls = watcherLibrary.GetClientRemoteUrls();
            foreach (string clientRemoteUrl in clientRemoteUrls)
            {
                try
                {
                    // Activator.GetObject builds a proxy for the stored URL. Any exception while
                    // building or checking it, or a null result, marks the client as gone.
                    WatcherRemotingClientInterface client = (WatcherRemotingClientInterface)Activator.GetObject(typeof(WatcherRemotingClientInterface), clientRemoteUrl);
                    if (!client.Equals(null))
                    {
                        // A reconnected client starts with a zero failure count.
                        clients[clientRemoteUrl] = client;
                        clientConnectionFailures[clientRemoteUrl] = 0;
                    }
                    else
                    {
                        throw new RemotingException();
                    }
                }
                catch (RemotingException e)
                {
                    removeClientsFromDb.Add(clientRemoteUrl);
                    helpers.LogError("Expected error: remoting client " + clientRemoteUrl + " closed. ", e, true);
                }
                catch (ArgumentNullException e)
                {
                    removeClientsFromDb.Add(clientRemoteUrl);
                    helpers.LogError("Expected error: remoting client " + clientRemoteUrl + " closed. ", e, true);
                }
                catch (MemberAccessException e)
                {
                    removeClientsFromDb.Add(clientRemoteUrl);
                    helpers.LogError("Expected error: remoting client " + clientRemoteUrl + " closed. ", e, true);
                }
                catch (Exception e)
                {
                    removeClientsFromDb.Add(clientRemoteUrl);
                    helpers.LogError("Expected error: remoting client " + clientRemoteUrl + " closed. ", e, true);
                }
            }

            foreach (string clientrRemoteUrl in removeClientsFromDb)
            {
                RemoveClientFromDb(clientrRemoteUrl);
            }
        }

        // Tells every client, including those just restored, the library's current state.
        // InvokeClients takes clientLock itself, so this call sits after the lock block.
        InformWatcherWorkingState(watcherLibrary.WorkingState);
    }

    // _______________________________________________________________________________________________
    private void RemoveClientFromDb(string clientUrl)
    {
        // Database removal goes through thisLock like the other library calls. It is also called
        // while clientLock is already held.
        lock (thisLock)
        {
            watcherLibrary.RemoveWatcherClientFromDb(clientUrl);
        }
    }

    // _______________________________________________________________________________________________
    private void CreateServerChannel(Object channelIndexObject)
    {
        // Runs on a worker thread started by InitServer, which passes a boxed index from 1 to
        // channelCount.
        int channelIndex = (int)channelIndexObject;

        helpers.LogError("Info: WatcherRemoter.CreateServerChannel started", true);
        // Constructs a server connection.

        // Indicate the preferred type filter level to use for sinks that support a TypeFilterLevel property.
        BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
        // Full filter level lets the formatter deserialize any type, including client objects
        // passed by reference, such as the one given to AddWatcherClient2.
        provider.TypeFilterLevel = TypeFilterLevel.Full;

        // Constructs the properties of the server channel.

        IDictionary channelProperties = new Hashtable();
        // Each channel gets its own proxy that forwards to this remoter, so remote callers reach
        // this object only through it. The channel, port and object names depend on the database
        // and channel index passed to Consts.
        MarshalByRefObject remotingObject = new WatcherRemoterProxy(this);

        // set channel name
        channelProperties["name"] = Consts.GetWatcherServerChannelName(watcherLibrary.Db, channelIndex);
        // set port name
        channelProperties["portName"] = Consts.GetWatcherServerChannelName(watcherLibrary.Db, channelIndex);

        channelProperties["connectionTimeout"] = 60000;

        try
        {
            // Create SID for the Everyone group
            SecurityIdentifier sidEveryone = new SecurityIdentifier("S-1-1-0");

            // Translate the SID into an NTAccount.
            NTAccount account = (NTAccount)sidEveryone.Translate(typeof(NTAccount));
            // The well-known Everyone SID is translated to its local account name. If translation
            // fails, the error is logged and channel creation continues without this entry.
            channelProperties["authorizedGroup"] = account.Value;
        }
        catch (Exception e)
        {
            helpers.LogError("Info: WatcherRemoter.CreateServerChannel principals", e);
        }

        IpcServerChannel ipServerChannel = null;
        // Cleared first so that a failed try leaves no proxy from an earlier try in the slot.
        channelRemotingObjects[channelIndex - 1] = null;

        try
        {
            helpers.LogError("Info: WatcherRemoter.CreateServerChannel IpcServerChannel...", true);
            ipServerChannel = new IpcServerChannel((string)channelProperties["name"], (string)channelProperties["portName"], provider);
            helpers.LogError("Info: WatcherRemoter.CreateServerChannel ok", true);
            ChannelServices.RegisterChannel(ipServerChannel, false);
            helpers.LogError("Info: WatcherRemoter.CreateServerChannel RegisterChannel ok", true);

            // Stored before Marshal; the catch block clears it again if publishing fails.
            channelRemotingObjects[channelIndex - 1] = remotingObject;

            RemotingServices.Marshal(remotingObject, Consts.GetWatcherServerObjectName(watcherLibrary.Db, channelIndex));
            helpers.LogError("Info: WatcherRemoter.CreateServerChannel Marshal ok", true);
        }
        catch (Exception e)
        {
            // Cleanup runs only when the channel object was created. Each undo step is tried on
            // its own, so one failure does not skip the rest.
            if (ipServerChannel != null)
            {
                try
                {
                    RemotingServices.Disconnect(remotingObject);
                }
                catch { }

                try
                {
                    ipServerChannel.StopListening(null);
                }
                catch { }

                try
                {
                    ChannelServices.UnregisterChannel(ipServerChannel);
                }
                catch { }

                ipServerChannel = null;
                channelRemotingObjects[channelIndex - 1] = null;
            }

            helpers.LogError("WatcherRemoter.InitServer", e);
        }

        // Written last, so the slot is non-null only when construction, registration and
        // publishing all succeeded. InitServer reads this slot after joining the thread.
        serverChannels[channelIndex - 1] = ipServerChannel;
        helpers.LogError("Info: WatcherRemoter.CreateServerChannel finished.", true);
    }

    // _______________________________________________________________________________________________
    /// <summary>
    /// Several server channels are created on the watcher, each tried a few times.
    /// Returns true when at least one channel was created.
    /// </summary>
    private bool InitServer(ref bool abort)
    {
        bool result = false;

        helpers.LogError("Info: WatcherRemoter.InitServer started", true);
        // A try that times out costs up to 2 s in Join, 2 s more after Abort, and a 2 s pause
        // before the next try. Three such tries on one channel take about 18 s at most.
        const int maxConnectionTries = 3;

        for (int channelIndex = 1; channelIndex <= channelCount; channelIndex++)
        {
            // Channels already up from an earlier call are skipped.
            if (serverChannels[channelIndex - 1] == null)
            {
                for (int connectionTry = 0; (connectionTry < maxConnectionTries) && !abort; connectionTry++)
                {
                    // A separate thread lets a hung channel setup be abandoned after the 2 s Join
                    // timeout.
                    Thread thread = new Thread(new ParameterizedThreadStart(CreateServerChannel));

                    thread.Start(channelIndex);

                    if (thread.Join(2000))
                    {
                        if (serverChannels[channelIndex - 1] != null)
                        {
                            result = true;
                            // Leaves only the retry loop; the outer loop still goes on to the next
                            // channel index.
                            break;
                        }
                    }
                    else
                    {
                        // The thread is aborted and given another 2 s to end before the next try.
                        thread.Abort();
                        thread.Join(2000);
                    }

                    helpers.LogError("Info: WatcherRemoter.InitServer CreateServerChannel (index: " + channelIndex + ") try" + (connectionTry + 1).ToString() + " failed.", true);

                    // Pause of up to 2 s between tries, checked every 100 ms so that abort takes
                    // effect quickly.
                    for (int i = 0; (i < 20) && !abort; i++)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        helpers.LogError("Info: WatcherRemoter.InitServer finished.", true);
        // True when at least one channel came up during this call.
        return result;
    }

    // _______________________________________________________________________________________________
    public bool ScanFileSystem(bool asynchronous, bool logTouchedAsErrors)
    {
        bool result = true;
        lock (thisLock)
        {
            if (watcherLibrary != null)
            {
                // Asynchronous scans run on a background thread and return true at once, and
                // logTouchedAsErrors is not passed on. The synchronous path returns the library's
                // own result.
                if (asynchronous)
                {
                    Thread thread = new Thread(new ThreadStart(watcherLibrary.ScanFileSystemForThreadStart));
                    thread.IsBackground = true;
                    thread.Start();
                }
                else
                {
                    result = watcherLibrary.ScanFileSystem(logTouchedAsErrors, false);
                }
            }
        }

        return result;
    }

    // _______________________________________________________________________________________________
    public void NotifyFilesChanged(string[] localPaths)
    {
        // Called without thisLock, unlike the other library requests here.
        watcherLibrary.NotifyFilesChanged(localPaths);
    }

    // _______________________________________________________________________________________________
    public void AddWatcherClient(WatcherRemotingClientInterface client, string clientObjectUri)
    {
        lock (clientLock)
        {
            // Registering the same URI again replaces the old proxy and resets its failure count.
            clients[clientObjectUri] = client;
            clientConnectionFailures[clientObjectUri] = 0;
        }
    }

    // _______________________________________________________________________________________________
    public void AddWatcherClient2(MarshalByRefObject client, string clientObjectUri)
    {
        // A client that arrives implementing the callback interface is used as it is. Otherwise a
        // proxy is built from clientObjectUri, used as a URL.
        WatcherRemotingClientInterface clientInterface = client as WatcherRemotingClientInterface;

        if (clientInterface == null)
        {
            try
            {
                clientInterface = (WatcherRemotingClientInterface)Activator.GetObject(typeof(WatcherRemotingClientInterface), clientObjectUri);
                if (clientInterface.Equals(null))
                {
                    clientInterface = null;
                }
            }
            catch
            {
                // Any failure drops the registration without telling the caller.
                clientInterface = null;
            }
        }

        if (clientInterface != null)
        {
            lock (clientLock)
            {
                clients[clientObjectUri] = clientInterface;
                clientConnectionFailures[clientObjectUri] = 0;
            }
        }
    }

    // _______________________________________________________________________________________________
    public WatcherWorkingState RequestWorkingState()
    {
        // Read without thisLock.
        return watcherLibrary.WorkingState;
    }

    // _______________________________________________________________________________________________
    private void InvokeClients(ClientInvokation clientInvokation, Object data)
    {
        List<string> removeClients = null;

        lock (clientLock)
        {
            foreach (KeyValuePair<string, WatcherRemotingClientInterface> clientPair in clients)
            {
                string clientObjectUri = clientPair.Key;

                try
                {
                    // Clients are called one after another on this thread while clientLock is
                    // held, so a slow client delays the others and any registration in progress.
                    clientInvokation(clientPair.Value, data);
                }
                catch (RemotingException)
                {
                    // The removal list is created on the first failure only.
                    if (removeClients == null)
                    {
                        removeClients = new List<string>();
                    }

                    if (!clientConnectionFailures.ContainsKey(clientObjectUri))
                    {
                        clientConnectionFailures[clientObjectUri] = 0;
                    }

                    clientConnectionFailures[clientObjectUri]++;

                    // With a limit of 3, the counts 1, 2 and 3 keep the client; the fourth
                    // RemotingException gives 4 and marks it for removal.
                    if (clientConnectionFailures[clientObjectUri] > maxClientConnectionFailures)
                    {
                        removeClients.Add(clientObjectUri);
                    }
                }
                catch (Exception e)
                {
                    // Other exceptions are logged but do not count toward removal.
                    helpers.LogError("WatcherRemoter.InvokeClients", e);
                }
            }

            // Removal waits until the loop ends because the dictionary cannot change while it is
            // being enumerated. The client is also deleted from the database, so AddClientsFromDb
            // will not restore it.
            if (removeClients != null)
            {
                foreach (string clientObjectUri in removeClients)
                {
                    if (clientObjectUri != null)
                    {
                        clients.Remove(clientObjectUri);
                        clientConnectionFailures.Remove(clientObjectUri);
                        RemoveClientFromDb(clientObjectUri);
                    }
                }
            }
        }
    }

    private void InformWathcerWorkingState(WatcherRemotingClientInterface client, Object data)
    {
        // data is the boxed WatcherWorkingState passed in by InformWatcherWorkingState.
        client.InformWatcherWorkingState((WatcherWorkingState)data);
    }

    // _______________________________________________________________________________________________
    public void RefreshClients()
    {
        // Calls Refresh on every registered client through the private overload below.
        InvokeClients(RefreshClients, null);
    }

    // _______________________________________________________________________________________________
    private void RefreshClients(WatcherRemotingClientInterface client, Object data)
    {
        client.Refresh();
    }

    // _______________________________________________________________________________________________
    private void AttributesChanged(WatcherRemotingClientInterface client, Object data)
    {
        client.AttributesChanged();
    }

    // _______________________________________________________________________________________________
    public void AttributesChanged()
    {
        // Skipped before initialization because the client maps do not exist yet.
        if (successfullyInitialized)
        {
            InvokeClients(AttributesChanged, null);
        }
    }

    // _______________________________________________________________________________________________
    /// <summary>
    /// Watcher's server clients should refresh when the watcher is disconnected and connected
    /// </summary>
    public void InformWatcherWorkingState(WatcherWorkingState state)
    {
        if (successfullyInitialized)
        {
            // The state is boxed into data and unboxed again in InformWathcerWorkingState for each
            // client.
            InvokeClients(InformWathcerWorkingState, state);
        }
    }

    // _______________________________________________________________________________________________
    public void PathConfigurationChanged()
    {
        // Runs under thisLock, so it does not overlap scans, synchronization, start or stop
        // requests made through this remoter.
        lock (thisLock)
        {
            watcherLibrary.PathConfigurationChanged();
        }
    }

    // _______________________________________________________________________________________________
    public bool SynchronizeRemoteDb(int pathId)
    {
        bool result;
        lock (thisLock)
        {
            result = watcherLibrary.SynchronizeRemoteDb(pathId);
        }

        return result;
    }

    public void Dispose() { }

    public bool Stop()
    {
        bool result;
        lock (thisLock)
        {
            // SoftStop and SoftStart run under thisLock like the other library requests and return
            // whatever the library reports.
            result = watcherLibrary.SoftStop();
        }
        return result;
    }

    public bool Start()
    {
        bool result;
        lock (thisLock)
        {
            result = watcherLibrary.SoftStart();
        }
        return result;
    }
    // _______________________________________________________________________________________________
    static internal void StaticDispose(HelperInterface helpers)
    {
        // Each channel is torn down in the reverse order of setup: unpublish the proxy, stop
        // listening, then unregister. If a step throws, the slot keeps its references and the
        // error is logged.
        for (int i = 0; i < channelCount; i++)
        {
            if (serverChannels[i] != null)
            {
                try
                {
                    RemotingServices.Disconnect(channelRemotingObjects[i]);
                    serverChannels[i].StopListening(null);
                    ChannelServices.UnregisterChannel(serverChannels[i]);
                    serverChannels[i] = null;
                    channelRemotingObjects[i] = null;
                }
                catch (Exception e)
                {
                    helpers.LogError("WatcherRemoter.StaticDispose", e);
                }
            }
        }
    }
}
}
