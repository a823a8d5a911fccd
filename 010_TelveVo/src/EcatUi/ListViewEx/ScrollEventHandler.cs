/*
 * Declares the delegate that carries WinForms ScrollEventArgs to subscribers.
 */
using System.Windows.Forms;
namespace TelveVo.EcatUi.ListViewEx {
    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);
}
