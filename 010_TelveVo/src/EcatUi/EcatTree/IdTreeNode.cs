/*
 * A tree node that carries a list of integer ids and a string value, with helpers that walk its
 * ancestors. Id is the first stored id, or -1 when none has been added. NodeDepth and the two
 * value tables are computed on first read and then cached, so they reflect where the node sat at
 * that moment. GetNamePath builds a root-first path where each step is a node id or the node's
 * text. Dispose is a virtual hook that the subtree clearing in PopulableIdTreeNode calls on each
 * child.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi.EcatTree
{
    class IdTreeNode : TreeNode, IDisposable    
    {
        public bool NumericSort = false;

        List<int> ids;
        public IdTreeNode(string text) : base(text)
        {
            ids = new List<int>();
        }

        public virtual string SortText
        {
            get { return Text; }
        }


        /// <summary>
        /// Only the first added id is exposed here; the others are reachable only through
        /// GetIdsAsString.
        /// </summary>
        public int Id
        {
            get
            {
                if (ids.Count > 0)
                {
                    return ids[0];
                }
                return -1;
            }
        }

        private string value;
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public void AddId(int id)
        {
            this.ids.Add(id);

        }


        /// <summary>
        /// Joins the ids with commas and drops the trailing comma: ids 3 and 7 give "3,7", no ids
        /// give "".
        /// </summary>
        public string GetIdsAsString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (int id in this.ids)
            {
                sb.Append(id + ",");
            }
            if (sb.Length > 0)
            {
                return sb.ToString().Substring(0,sb.Length-1);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Returns this node if it is populable, else climbs the parents. It returns null on
        /// reaching the root or a parent that is not an IdTreeNode.
        /// </summary>
        public PopulableIdTreeNode FindPopulableParentNode()
        {
            PopulableIdTreeNode ptn = this as PopulableIdTreeNode;
            if (ptn == null)
            {
                IdTreeNode idtn = this.Parent as IdTreeNode;
                if (idtn != null)
                {
                    ptn = idtn.FindPopulableParentNode();
                }
            }
            return ptn;
        }

        /// <summary>
        /// -1 marks "not yet computed"; a root node gets 0. The cast in the loop throws if any
        /// ancestor is not an IdTreeNode.
        /// </summary>
        private int nodeDepth = -1;
        public int NodeDepth
        {
            get
            {
                if (this.nodeDepth < 0)
                {
                    IdTreeNode n = this;
                    this.nodeDepth = 0;
                    while (n.Parent != null)
                    {
                        n = (IdTreeNode)n.Parent;
                        this.nodeDepth++;
                    }
                }
                return this.nodeDepth;
            }
        }

        private int[] valueIds;
        private string[] values;
        /// <summary>
        /// The arrays are as long as the depth, but only depths 1 and 2 fill slots. Depth 0 gives
        /// empty arrays; deeper nodes keep zeros and nulls. For a depth-2 node, valueIds becomes
        /// [parent.Id, this.Id].
        /// </summary>
        private void InitValueTable()
        {
            int depth = this.NodeDepth;
            this.valueIds = new int[depth];
            this.values = new string[depth];

            IdTreeNode rootNode = null;
            if (depth == 1)
                rootNode = this;
            else if (depth == 2)
                rootNode = (IdTreeNode)Parent;
            IdTreeNode subRootNode = null;
            if (depth == 2)
                subRootNode = this;
            if (rootNode != null)
            {
                valueIds[0] = rootNode.Id;
                values[0] = rootNode.Value;
            }
            if (subRootNode != null)
            {
                valueIds[1] = subRootNode.Id;
                values[1] = subRootNode.Value;
            }
        }
        public int[] ValueIds
        {
            get
            {
                if (this.valueIds == null)
                    InitValueTable();
                return this.valueIds;
            }
        }
        public string[] Values
        {
            get
            {
                if (this.values == null)
                    InitValueTable();
                return this.values;
            }
        }

        public IdTreeNode RootNode
        {
            get
            {
                IdTreeNode root = this;
                while (root.Parent != null)
                {
                    root = (IdTreeNode)root.Parent;
                }
                return root;
            }
        }

        /// <summary>
        /// A node with at least one id whose first id is negative contributes that id as a NodeId.
        /// Any other node contributes its Text, including one with no ids, whose Id also reads -1.
        /// </summary>
        private object PathElement
        {
            get
            {
                if (this.ids.Count > 0 && this.Id < 0)
                {
                    return (EcatTree.NodeId)(this.Id);
                }
                else
                    return this.Text;
            }
        }
        /// <summary>
        /// Counts the node and its IdTreeNode ancestors, then fills the array from the end so index
        /// 0 is the root. For root &gt; a &gt; this the path is [root, a, this].
        /// </summary>
        public EcatTree.NodePath GetNamePath()
        {
            IdTreeNode branchNode = this.Parent as IdTreeNode;
            int nodeCount = 1;
            while (branchNode != null)
            {
                nodeCount++;
                branchNode = branchNode.Parent as IdTreeNode;
            }
            object[] namePath = new object[nodeCount];
            branchNode = this;
            for (int ix = nodeCount - 1; ix >= 0; ix--)
            {
                namePath[ix] = branchNode.PathElement;
                branchNode = branchNode.Parent as IdTreeNode;
            }
            return new EcatTree.NodePath(namePath);
        }


        #region IDisposable Members

        public virtual void Dispose()
        {
            // do nothing
        }

        #endregion
    }
}
