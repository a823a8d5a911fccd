/*
 * Orders tree nodes by their SortText using the number-aware comparer or plain string CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using TelveVo.EcatUi.ListViewSorter;

namespace TelveVo.EcatUi.EcatTree
{
    class EcatTreeNodeSorter : IComparer
    {
        private NumberCaseInsensitiveComparer objectCompare = new NumberCaseInsensitiveComparer();

        public EcatTreeNodeSorter()
        {

        }
        /// <summary>
        /// Both arguments must be IdTreeNode, or the casts throw InvalidCastException.
        /// </summary>
        public int Compare(object x, object y)
        {
            IdTreeNode tx = (IdTreeNode)x;
            IdTreeNode ty = (IdTreeNode)y;
            // Only the first node's NumericSort flag picks the mode, so a mixed pair follows x.
            if (tx.NumericSort)
                return objectCompare.Compare(tx.SortText, ty.SortText);
            else
                return tx.SortText.CompareTo(ty.SortText);
        }
    }
}
