/*
 * Declares only the delegate that carries SubItemEventArgs to list view subscribers.
 */
namespace TelveVo.EcatUi {
    namespace ListViewEx {
        public delegate void SubItemEventHandler(object sender, SubItemEventArgs e);
    }
}
