using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelveVo.EcatUi.ListViewEx
{
    /// <summary>
    /// EventArgs for the SubItemEndEditing event: the edited item and the index of its sub-item.
    /// </summary>
    [ComVisible(false)]
    public class SubItemEndEditingEventArgs : SubItemEventArgs
    {
        public SubItemEndEditingEventArgs(ListViewItem item, int subItem)
            : base(item, subItem, MouseButtons.None)
        {
        }
    }
}
