using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelveVo.EcatUi.ListViewEx
{
    /// <summary>
    /// ListView that reports clicks on sub-items and reads its selection by index, so the same
    /// calls work in virtual mode, where SelectedItems cannot be used.
    /// </summary>
    [ComVisible(false)]
    public class ListViewEx : ListView
    {
        private bool doubleClickActivation = false;

        /// <summary>
        /// Raised with the item and column under the pointer: on a double click when
        /// DoubleClickActivation is set, otherwise on every mouse button release.
        /// </summary>
        public event SubItemEventHandler SubItemClicked;
        public event SubItemEventHandler SubItemBeginEditing;
        public event SubItemEndEditingEventHandler SubItemEndEditing;
        public event VisibleItemsChangedEventHandler VisibleItemsChanged;

        public ListViewEx()
        {
        }

        public bool DoubleClickActivation
        {
            get { return doubleClickActivation; }
            set { doubleClickActivation = value; }
        }

        /// <summary>
        /// Item at a display index. Virtual lists override this to hand out their own items.
        /// </summary>
        protected virtual ListViewItem GetItemAtIndex(int i)
        {
            return Items[i];
        }

        /// <summary>
        /// The selected items in index order; empty, never null, when nothing is selected.
        /// </summary>
        public ICollection GetSelectedItems()
        {
            List<ListViewItem> result = new List<ListViewItem>();
            foreach (int index in SelectedIndices)
            {
                ListViewItem item = GetItemAtIndex(index);
                if (item != null)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The first selected item, or null when nothing is selected.
        /// </summary>
        public ListViewItem GetSelectedItem()
        {
            foreach (ListViewItem item in GetSelectedItems())
            {
                return item;
            }
            return null;
        }

        public virtual void SelectAll()
        {
            int count = VirtualMode ? VirtualListSize : Items.Count;
            BeginUpdate();
            for (int i = 0; i < count; i++)
            {
                SelectedIndices.Add(i);
            }
            EndUpdate();
        }

        public virtual void SetView(View view)
        {
            View = view;
        }

        /// <summary>
        /// Sizes every column to the wider of its header and its contents.
        /// </summary>
        public void SizeBySettingColumnWidths()
        {
            foreach (ColumnHeader column in Columns)
            {
                column.Width = -2;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!doubleClickActivation)
            {
                OnSubItemClicked(e);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (doubleClickActivation)
            {
                OnSubItemClicked(e);
            }
        }

        private void OnSubItemClicked(MouseEventArgs e)
        {
            ListViewHitTestInfo hit = HitTest(e.X, e.Y);
            if (hit.Item != null && SubItemClicked != null)
            {
                int subItem = (hit.SubItem != null) ? hit.Item.SubItems.IndexOf(hit.SubItem) : 0;
                SubItemClicked(this, new SubItemEventArgs(hit.Item, subItem, e.Button));
            }
        }
    }
}
