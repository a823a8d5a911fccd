/*
 * Passes database attribute-change callbacks to the remoter. WatcherRemoter.AttributesChanged then
 * forwards the notice to registered clients, but only once the remoter has been initialized.
 */
using TelveVo.ModelDb.TypeLib;


namespace TelveVo.WatcherLibrary
{
// ```````````````````````````````````````````````````````````````````````````````````````````````````
internal class WatcherDbListener : DbListener
{
    private WatcherRemoter remotingInterface;

    // _______________________________________________________________________________________________
    internal WatcherDbListener(WatcherRemoter remotingInterface)
    {
        this.remotingInterface = remotingInterface;
    }

    // _______________________________________________________________________________________________
    void DbListener.AttributesChanged()
    {
        remotingInterface.AttributesChanged();
    }
}
}
