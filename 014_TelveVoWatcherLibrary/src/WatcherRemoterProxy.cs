/*
 * Serves as the object published on each IPC server channel. It is a MarshalByRefObject that
 * forwards each call from remote clients to the WatcherRemoter it wraps and returns that result
 * unchanged. Keeping the published object separate lets WatcherRemoter publish one proxy per
 * channel while remaining an ordinary object itself.
 */
using System;
using TelveVo.ModelDb.TypeLib;     // ModelDbIO

namespace TelveVo.WatcherLibrary
{
// ```````````````````````````````````````````````````````````````````````````````````````````````````
class WatcherRemoterProxy : MarshalByRefObject, WatcherRemotingInterface
{
    /// <summary>
    /// The WatcherRemoter that does the actual work; CreateServerChannel passes it in.
    /// </summary>
    private WatcherRemotingInterface parent;

    // _______________________________________________________________________________________________
    public WatcherRemoterProxy(WatcherRemotingInterface parent)
    {
        this.parent = parent;
    }

    /// <summary>
    /// A null lease means remoting never expires this object, so clients can keep calling it for as
    /// long as the channel stays published.
    /// </summary>
    public override object InitializeLifetimeService()
    {
        return null;
    }

    // _______________________________________________________________________________________________
    public void AddWatcherClient(WatcherRemotingClientInterface client, string clientObjectUri)
    {
        parent.AddWatcherClient(client, clientObjectUri);
    }

    // _______________________________________________________________________________________________
    public void AddWatcherClient2(System.MarshalByRefObject client, string clientObjectUri)
    {
        // Clients passed here arrive as remoting references, and the remoter decides whether they
        // implement the callback interface.
        parent.AddWatcherClient2 (client, clientObjectUri);
    }

    // _______________________________________________________________________________________________
    public void PathConfigurationChanged()
    {
        parent.PathConfigurationChanged();
    }

    // _______________________________________________________________________________________________
    public bool ScanFileSystem(bool asynchronous, bool logTouchedAsErrors)
    {
        // Asynchronous scans return true at once; only a synchronous scan returns a real outcome
        // across the channel.
        return parent.ScanFileSystem(asynchronous, logTouchedAsErrors);
    }   

    // _______________________________________________________________________________________________
    public void NotifyFilesChanged(string[] localPaths)
    {
        parent.NotifyFilesChanged(localPaths);
    }

    // _______________________________________________________________________________________________
    public WatcherWorkingState RequestWorkingState()
    {
        return parent.RequestWorkingState();
    }

    // _______________________________________________________________________________________________
    public bool SynchronizeRemoteDb(int pathId)
    {
        return parent.SynchronizeRemoteDb(pathId);
    }

    public bool Stop()
    {
        return parent.Stop();
    }

    public bool Start()
    {
        return parent.Start();
    }
}
}
