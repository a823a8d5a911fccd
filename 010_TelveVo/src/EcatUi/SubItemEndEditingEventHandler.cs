/*
 * Declares the delegate that carries SubItemEndEditingEventArgs to list view subscribers.
 */
namespace TelveVo.EcatUi {
    namespace ListViewEx {
        public delegate void SubItemEndEditingEventHandler(object sender, SubItemEndEditingEventArgs e);
    }
}
