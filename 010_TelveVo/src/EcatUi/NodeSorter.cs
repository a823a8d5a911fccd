/*
 * Non-generic IComparer that passes every pair of objects to one NumberCaseInsensitiveComparer
 * built in the constructor. Compare is virtual, so subclasses can override it.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace TelveVo.EcatUi
{
	internal class NodeSorter : IComparer
    {
        private ListViewSorter.NumberCaseInsensitiveComparer objectCompare;

        public NodeSorter()
        {
            this.objectCompare = new ListViewSorter.NumberCaseInsensitiveComparer();
        }

        public virtual int Compare(Object x, Object y)
        {
            return this.objectCompare.Compare(x, y);
        }
    }
}
