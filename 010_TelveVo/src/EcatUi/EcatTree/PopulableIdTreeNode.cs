/*
 * Abstract base for tree nodes that build their own children in Populate. BeginUpdate and
 * EndUpdate forward to the owning EcatTree so bulk changes repaint once. ClearAndDisposeChildNodes
 * removes the whole subtree, disposing deepest nodes first. SortText is the id zero-padded to ten
 * digits, so id 42 sorts as "0000000042" instead of by text.
 */
using System;
using System.Windows.Forms;

namespace TelveVo.EcatUi.EcatTree
{
    abstract class PopulableIdTreeNode : IdTreeNode
    {
        protected EcatTree ecatTree;
        public PopulableIdTreeNode(string name, EcatTree ecatTree)
            : base(name)
        {
            this.ecatTree = ecatTree;
        }

        protected void BeginUpdate()
        {
            ecatTree.BeginUpdate();
        }
        protected void EndUpdate()
        {
            ecatTree.EndUpdate();
        }

        private void ClearAndDisposeChildNodes(TreeNode node)
        {
            // Each child's subtree is disposed before the child itself. The collection is cleared
            // only after the loop, because changing it during foreach would throw.
            foreach (TreeNode child in node.Nodes)
            {
                ClearAndDisposeChildNodes(child);
                IDisposable obj = child as IDisposable;
                if (obj != null)
                    obj.Dispose();
            }
            node.Nodes.Clear();
        }

        internal void ClearAndDisposeChildNodes()
        {
            this.ClearAndDisposeChildNodes(this);
        }

        public abstract void Populate();

        public override string SortText
        {
            get
            {
                return this.Id.ToString("0000000000");
            }
        }
    }
}
