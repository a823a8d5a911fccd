using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi.ListViewEx
{
    /// <summary>
    /// EventArgs for the SubItemClicked and SubItemEndEditing events
    /// </summary>
    [ComVisible(false)]
    public class SubItemEventArgs : EventArgs
    {
        /// <summary>
        /// The -1 default means the main column. The constructor always overwrites it.
        /// </summary>
        private int _subItemIndex = -1;
        private ListViewItem _item;
        private MouseButtons mouseButton;

        /// <summary>
        /// Creates a new instance of SubItemEventArgs
        /// </summary>
        /// <param name="item">ListViewItem that was hit</param>
        /// <param name="subItem">Index of the hit SubItem</param>
        /// <param name="mouseButton">kind of mousebutton used (eg. left, right)</param>
        public SubItemEventArgs(ListViewItem item, int subItem, MouseButtons mouseButton)
        {
            // The index is stored as given, with no range check against the item's sub-items.
            // Callers pass a real sub-item index or -1.
            _subItemIndex = subItem;
            _item = item;
            this.mouseButton = mouseButton;
        }

        /// <summary>
        /// Get index of SubItem that was hit (-1 means main column)
        /// </summary>
        public int SubItem { get { return _subItemIndex; } }
        /// <summary>
        /// Get ListViewItem that was hit
        /// </summary>
        public ListViewItem Item { get { return _item; } }
    }
}
