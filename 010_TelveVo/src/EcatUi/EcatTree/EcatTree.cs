/*
 * A Windows Forms tree that shows the catalog's fixed root nodes (components, layouts, packages,
 * other documents, model lists, web sites, the local file system and remote models) and turns the
 * selected node into query filters for the owning control. Initialize stores the database
 * interface and the user control, builds the context menu, creates and fills the root nodes and
 * only then attaches the mouse, key, label-edit and drag-drop handlers. NodeSelected clears and
 * refills a cached current node and root node; the Include*, AttributeIds, Values, ModelListId and
 * path properties all read that cache. NodePath names a node by a chain of texts and NodeId
 * values, with a '$'-escaped string form that GetOpenNodes produces and FindNode, ExpandNode and
 * SelectNode consume. Refreshes go through each node's populable parent, and a one-second timer
 * can defer one "Local File System" refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Data.Common;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi.EcatTree
{
    /// <summary>
    /// Each root node is held twice: in a typed field used by the menu handlers, and in rootNodes
    /// keyed by NodeId. Whether a root is shown is a separate matter, decided by SetNodeVisible.
    /// </summary>
    internal class EcatTree : TreeView
    {
        /// <summary>
        /// Ids of the fixed nodes. Every value is negative, so none of them passes the Id &gt; 0
        /// test in CurrentPathId.
        /// </summary>
        public enum NodeId
        {
            None = -1000,

            Components = -100,
            Layouts = -101,
            ComponentPackages = -102,
            OtherDocuments = -103,
            ModelLists = -104,
            /// <summary>
            /// Action nodes under ModelLists. The Include* properties leave these two out, and
            /// NodeSelected opens a dialog when one of them is clicked.
            /// </summary>
            NewModelList = -1041,
            CreateComponentPackage = -1042,
            /// <summary>
            /// Parents of problem entries. NodeSelected resolves a clicked child's Value as a vcid
            /// under VcidConflicts and as a URL under MissingDependencies.
            /// </summary>
            VcidConflicts = -1051,
            MissingDependencies = -1052,

            FileSystem = -106,
            RemoteModels = -107,

            WebSites = -108,
        }

        /// <summary>
        /// Indexes into the ImageList as PopulateShellImageList fills it. That method adds
        /// action.ico three times, at 0, 1 and 2, so Action = 1 points at the second copy and
        /// Favorit starts at 3. Example: ClosedFolder counts on from Favorit to 11, the twelfth
        /// image, which is Browse_Folder_Closed.ico. The values match only when the list was empty
        /// before those adds.
        /// </summary>
        public enum ShellImageId
        {
            Action = 1,
            /// <summary>
            /// From here each member is one more than the previous one: Info = 4, ModelList = 5,
            /// and so on up to CreateComponentPackage = 26.
            /// </summary>
            Favorit = 3,
            Info,
            ModelList,
            RightArrow,
            Search,
            Trash,
            Unavailable,
            Web,
            ClosedFolder,
            OpenFolder,
            Package,
            AddNewList,
            ConflictFolder,
            ConflictList,
            FavoritsClosed,
            FavoritsOpen,
            LocalFolder,
            RemoteFolder,
            RemoteList,
            WebFolder,
            WebList,
            LocalFolderOpen,
            ConflictFolderOpen,
            CreateComponentPackage,

            // The same images under the names the nodes use.
            FileSystemList = ClosedFolder,
            FileSystemList2 = OpenFolder,
            MyVariantList = ModelList,
            MyGenericVariantList = Favorit,
            AddModelList = AddNewList,
            CreatePackage = CreateComponentPackage,
        }

        /// <summary>
        /// Id of the "Add list" action node (NodeId.NewModelList); the "Create package" node takes
        /// the next lower id. ModelListIdMax is the DefaultListId of the first action node
        /// (DefaultModelList.AddNewList), the second takes ModelListIdMax + 1.
        /// </summary>
        public const int NewModelListId = (int)NodeId.NewModelList;
        public const int ModelListIdMax = (int)DefaultModelList.AddNewList;

        /// <summary>
        /// A sequence of path elements that never changes once built. Each element is either a
        /// string, matched against node Text, or a NodeId, matched against IdTreeNode.Id.
        /// </summary>
        public class NodePath
        {
            /// <summary>
            /// Null stands for the empty path, so Length reports 0 instead of failing.
            /// </summary>
            private object[] path;

            public NodePath()
            {
                path = null;
            }

            public NodePath(string nodeName)
            {
                path = new object[1];
                path[0] = nodeName;
            }

            public NodePath(NodeId predefinedId)
            {
                path = new object[1];
                path[0] = predefinedId;
            }

            /// <summary>
            /// Shares the other path's array rather than copying it. This works because no member
            /// writes to an array after construction; every operator builds a new one.
            /// </summary>
            public NodePath(NodePath nodePath)
            {
                path = nodePath.path;
            }

            /// <summary>
            /// Takes the given array as it is, without copying it, so the caller must not change it
            /// afterwards. Parse and the operators hand over arrays they have just built.
            /// </summary>
            internal NodePath(object[] path)
            {
                this.path = path;
            }

            public int Length
            {
                get
                {
                    if (path == null)
                        return 0;
                    else
                        return path.Length;
                }
            }

            /// <summary>
            /// On an empty path the array is null, so any index throws. Check Length first.
            /// </summary>
            public object this[int index]
            {
                get { return path[index]; }
            }

            /// <summary>
            /// Joins the elements with '/'. A NodeId becomes '$' plus its enum name, and a string
            /// that starts with '$' gets a second '$'. Example: [NodeId.ModelLists, "$Temp",
            /// "Chairs"] gives "$ModelLists/$$Temp/Chairs". An empty path gives "".
            /// </summary>
            public override string ToString()
            {
                if (path == null)
                    return "";

                string[] stringArray = new string[path.Length];
                for (int i = 0; i < path.Length; i++)
                {
                    object element = path[i];
                    string s = element as string;
                    if (s == null)
                    {
                        // A value that is not a named member prints as its number, for example
                        // "$-5". Enum.Parse accepts that number again, so such values still
                        // round-trip.
                        s = "$" + ((NodeId)element).ToString();
                    }
                    else
                    {
                        if (s[0] == '$')
                            s = "$" + s;
                    }
                    stringArray[i] = s;
                }

                return String.Join("/", stringArray);
            }

            /// <summary>
            /// Inverse of ToString. "$ModelLists/$$Temp/Chairs" gives [NodeId.ModelLists, "$Temp",
            /// "Chairs"]. It throws ArgumentException on an empty element (for "", "a//b" or a
            /// trailing '/'), on a lone "$" and, through Enum.Parse, on an unknown id name.
            /// </summary>
            public static NodePath Parse(string pathString)
            {
                string[] stringArray = pathString.Split('/');
                object[] elements = new object[stringArray.Length];
                for (int i = 0; i < elements.Length; i++)
                {
                    string s = stringArray[i];
                    if (s.Length == 0)
                        throw new ArgumentException("Zero length path element.");
                    if (s == "$")
                        throw new ArgumentException("Unescaped dollar sign.");
                    if (s.Length > 1 && s[0] == '$')
                    {
                        // A doubled "$$" marks a literal string, so one '$' is dropped: "$$Temp"
                        // becomes "$Temp".
                        if (s[1] == '$')
                            elements[i] = s.Substring(1);
                        else
                            elements[i] = (NodeId)Enum.Parse(typeof(NodeId), s.Substring(1));
                    }
                    else
                    {
                        elements[i] = s;
                    }
                }
                return new NodePath(elements);
            }

            /// <summary>
            /// Concatenation. When one side is empty, the other operand is returned as the same
            /// instance instead of a copy.
            /// </summary>
            public static NodePath operator +(NodePath a, NodePath b)
            {
                if (a.Length == 0)
                    return b;
                if (b.Length == 0)
                    return a;

                object[] p = new object[a.path.Length + b.path.Length];
                a.path.CopyTo(p, 0);
                b.path.CopyTo(p, a.path.Length);
                return new NodePath(p);
            }

            /// <summary>
            /// Empty strings are rejected because the string form cannot spell an empty element,
            /// and Parse would refuse it.
            /// </summary>
            public static NodePath operator +(string a, NodePath b)
            {
                if (a.Length == 0)
                    throw new ArgumentException("Path element cannot be empty.");
                if (b.Length == 0)
                    return new NodePath(a);

                object[] p = new object[1 + b.path.Length];
                p[0] = a;
                b.path.CopyTo(p, 1);
                return new NodePath(p);
            }

            public static NodePath operator +(NodePath a, string b)
            {
                if (b.Length == 0)
                    throw new ArgumentException("Path element cannot be empty.");
                if (a.Length == 0)
                    return new NodePath(b);

                object[] p = new object[a.path.Length + 1];
                a.path.CopyTo(p, 0);
                p[a.path.Length] = b;
                return new NodePath(p);
            }

            /// <summary>
            /// A NodeId needs no emptiness check. An empty right side yields a one-element path.
            /// </summary>
            public static NodePath operator +(NodeId a, NodePath b)
            {
                if (b.Length == 0)
                    return new NodePath(a);

                object[] p = new object[1 + b.path.Length];
                p[0] = a;
                b.path.CopyTo(p, 1);
                return new NodePath(p);
            }

            public static NodePath operator +(NodePath a, NodeId b)
            {
                if (a.Length == 0)
                    return new NodePath(b);

                object[] p = new object[a.path.Length + 1];
                a.path.CopyTo(p, 0);
                p[a.path.Length] = b;
                return new NodePath(p);
            }
        }

        /// <summary>
        /// Used only by treeView_DragOver, which sends message 277 to the tree's own window handle
        /// while a drag pointer is near the top or bottom edge.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// One-shot delay for a deferred repopulate. RefreshNode starts it, and the first tick
        /// stops it and populates nodesPopulate.
        /// </summary>
        private Timer timerUpdate = new Timer();
        /// <summary>
        /// Node whose Populate call the timer will make. Set just before the timer starts.
        /// </summary>
        private PopulableIdTreeNode nodesPopulate;
        /// <summary>
        /// Set by RefreshAll. The first "Local File System" populable parent refreshed while the
        /// flag is set uses it up: that node is deferred through the timer and the flag is cleared,
        /// so any later refresh of it runs at once until RefreshAll sets the flag again.
        /// </summary>
        private bool flagUpdate = false;

        private AddWebSiteForm addWebSiteForm;
        private string componentLevel1AttributeText = null;
        private string componentLevel2AttributeText = null;
        /// <summary>
        /// Node that context-menu actions work on. It is set on a right-button mouse-up and by the
        /// Delete and F2 keys, and the menu click handlers read it rather than the current
        /// selection.
        /// </summary>
        private IdTreeNode contextAccessedNode = null;
        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Filled once by InitialPopulate. It keeps every root even while SetNodeVisible has taken
        /// that root out of Nodes, so FindNode and RefreshAll still reach hidden roots.
        /// </summary>
        private Dictionary<NodeId, IdTreeNode> rootNodes = new Dictionary<NodeId, IdTreeNode>();
        /// <summary>
        /// Effect offered to DragOver. DragEnter sets Move|Link for the two accepted data formats,
        /// and DragLeave resets it to None.
        /// </summary>
        private DragDropEffects currentEffect = DragDropEffects.None;
        /// <summary>
        /// Cache of the selected IdTreeNode. CurrentNode fills it on demand and NodeSelected clears
        /// it.
        /// </summary>
        private IdTreeNode currentNode = null;
        /// <summary>
        /// Cache of the current node's root, filled by CurrentRootNode and cleared together with
        /// currentNode.
        /// </summary>
        private IdTreeNode currentRootNode = null;
        private EcatDbInterface db = null;
        /// <summary>
        /// Sorter held back while an outermost BeginUpdate is active, and put back by the matching
        /// EndUpdate.
        /// </summary>
        private IComparer disabledTreeViewSorter = null;
        private EcatUserControl ecatUserControl = null;
        /// <summary>
        /// -1 until PopulateComponents stores the attribute ids chosen for the two levels of the
        /// Components root.
        /// </summary>
        private int componentLevel1AttributeId = -1;
        private int componentLevel2AttributeId = -1;
        /// <summary>
        /// Found by name in InitialPopulate. A result of 0 triggers the lookup by the translated
        /// name.
        /// </summary>
        private int layoutLevel1AttributeId = -1;
        private int layoutLevel1ValueId = -1;
        private ToolStripMenuItem miCreateComponentPackage;
        private ToolStripMenuItem miInstallComponentPackage;
        private ToolStripMenuItem miDeleteModelList;
        private ToolStripMenuItem miOpen;
        private ToolStripMenuItem miRemoveWebSite;
        private ToolStripMenuItem miAddWebSite;
        private ToolStripMenuItem miRefresh;
        private ToolStripMenuItem miSynchronizeRemoteDb;
        private ToolStripMenuItem miRename;
        private ToolStripMenuItem miScanFileSystem;
        private ToolStripMenuItem miCreateComponentPackageLocal;
        private ToolStripMenuItem miCreateComponentPackageRemote;
        private ComponentsNode nodeComponents;
        private FileSystemNode nodeFileSystem;
        private RemoteModelsNode nodeRemoteModels;
        private LayoutsNode nodeLayouts;
        private ComponentPackagesNode nodeComponentPackages;
        private ModelListNode nodeModelLists;
        private OtherDocumentsNode nodeOtherDocuments;
        private WebSitesNode nodeWebSites;
        /// <summary>
        /// Guards treeView_DragOver against running again while a call is still in progress.
        /// </summary>
        private bool dragOverBusy = false;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate. Only the transitions 0→1 and 1→0 reach the base
        /// TreeView.
        /// </summary>
        private int updateOnCounter = 0;

        /// <summary>
        /// Public map keyed by web-site node text. miRemoveWebSite_Click drops the entry of a site
        /// it removes.
        /// </summary>
        public Dictionary<string, string> eCatWeb = new Dictionary<string, string>();

        #region Properties

        /// <summary>
        /// Delegates to the user control, so it can be used only after Initialize has stored
        /// ecatUserControl.
        /// </summary>
        internal HelperInterface helpers
        {
            get
            {
                return ecatUserControl.helpers;
            }
        }

        internal string ComponentLevel1AttributeText
        {
            get
            {
                return componentLevel1AttributeText;
            }
        }

        internal string ComponentLevel2AttributeText
        {
            get
            {
                return componentLevel2AttributeText;
            }
        }

        /// <summary>
        /// Filter attributes for the model query. Under Components it gives both level ids, for
        /// example { 12, -1 } when no second level was chosen; under Layouts it gives the single
        /// layout id; under any other root, or with nothing selected, it gives null.
        /// </summary>
        public int[] AttributeIds
        {
            get
            {
                IdTreeNode rootNode = CurrentRootNode;
                if (rootNode == null)
                    return null;

                if (rootNode.Id == (int)NodeId.Components)
                {
                    return new int[] { ComponentLevel1AttributeId, ComponentLevel2AttributeId };
                }
                else if (rootNode.Id == (int)NodeId.Layouts)
                {
                    return new int[] { layoutLevel1AttributeId };
                }
                
                return null;
            }
        }

        public int ComponentLevel1AttributeId
        {
            get { return componentLevel1AttributeId; }
        }

        public int ComponentLevel2AttributeId
        {
            get { return componentLevel2AttributeId; }
        }

        public IdTreeNode ContextAccessedNode
        {
            get { return contextAccessedNode; }
            set { contextAccessedNode = value; }
        }

        /// <summary>
        /// Reads SelectedNode only when the cache is empty, so the result stays the same until
        /// NodeSelected clears the cache, even if the selection changes.
        /// </summary>
        public IdTreeNode CurrentNode
        {
            get
            {
                if (currentNode == null)
                    currentNode = SelectedNode as IdTreeNode;
                return currentNode;
            }
        }

        /// <summary>
        /// Reads the cache field directly instead of CurrentNode, so it returns None until
        /// CurrentNode or NodeSelected has filled the cache.
        /// </summary>
        public NodeId CurrentNodeId
        {
            get
            {
                IdTreeNode node = currentNode;
                if (node != null)
                    return (NodeId)node.Id;
                else
                    return NodeId.None;
            }
        }

        /// <summary>
        /// Derived from CurrentNode.RootNode on first use and cached alongside it.
        /// </summary>
        public IdTreeNode CurrentRootNode
        {
            get
            {
                if (currentRootNode == null)
                {
                    if (CurrentNode != null)
                        currentRootNode = CurrentNode.RootNode;
                    else
                        currentRootNode = null;
                }

                return currentRootNode;
            }
        }

        public NodeId CurrentRootNodeId
        {
            get
            {
                IdTreeNode node = CurrentRootNode;
                if (node != null)
                    return (NodeId)node.Id;
                else
                    return NodeId.None;
            }
        }

        /// <summary>
        /// Lists only the roots currently in Nodes, in display order. Roots hidden through
        /// SetNodeVisible are left out even though rootNodes still holds them.
        /// </summary>
        public IdTreeNode[] VisibleRootNodes
        {
            get
            {
                List<IdTreeNode> result = new List<IdTreeNode>(this.Nodes.Count);

                foreach (TreeNode node in this.Nodes)
                {
                    IdTreeNode idNode = node as IdTreeNode;
                    if (idNode != null)
                    {
                        result.Add(idNode);
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Location that restricts the query. A non-root file-system node gives its Value as the
        /// folder. A web-site node gives its Value when that is non-empty, which leaves out the web
        /// root because InitialPopulate sets its Value to "". Anything else gives null.
        /// </summary>
        public string CurrentUrlPath
        {
            get
            {
                string urlPath = null;
                if (CurrentRootNodeId == NodeId.FileSystem && CurrentRootNode != CurrentNode)
                {
                    urlPath = CurrentNode.Value;
                }
                else if (CurrentRootNodeId == NodeId.WebSites && CurrentNode.Value != null && CurrentNode.Value.Length > 0)
                {
                    urlPath = CurrentNode.Value;
                }
                return urlPath;
            }
        }

        /// <summary>
        /// Collects the escaped path string of each expanded node, depth first with parents before
        /// children. Feeding the strings back through NodePath.Parse and ExpandNode restores the
        /// expansion state.
        /// </summary>
        public List<string> GetOpenNodes()
        {
            List<string> list = new List<string>();
            foreach (TreeNode node in this.Nodes)
            {
                IdTreeNode idNode = node as IdTreeNode;
                GetOpenNodes(idNode, list);
            }
            return list;
        }

        /// <summary>
        /// Does nothing when the path no longer resolves, for example when a folder has disappeared
        /// since the paths were saved.
        /// </summary>
        internal void ExpandNode(NodePath nodePath)
        {
            TreeNode node = FindNode(nodePath);
            if (node != null)
                node.Expand();
        }

        /// <summary>
        /// Returns the first match in collection order. A string is compared with Text, so two
        /// siblings with the same text cannot both be reached; a NodeId is compared with
        /// IdTreeNode.Id.
        /// </summary>
        private static TreeNode FindSubNode(TreeNodeCollection nodes, object pathElement)
        {
            string s = pathElement as string;
            if (s != null)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node.Text == s)
                        return node;
                }
            }
            else
            {
                NodeId id = (NodeId)pathElement;
                foreach (TreeNode node in nodes)
                {
                    IdTreeNode idNode = node as IdTreeNode;
                    if (idNode.Id == (int)id)
                        return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the whole path or returns null; a partial match is never returned. A NodeId as
        /// the first element is looked up in rootNodes first, so hidden roots resolve. Other first
        /// elements are searched among the visible top-level nodes.
        /// </summary>
        internal TreeNode FindNode(NodePath nodePath)
        {
            if (nodePath == null || nodePath.Length == 0)
                return null;

            TreeNode node = null;
            TreeNodeCollection nodes = null;

            string s = nodePath[0] as string;
            if (s == null)
            {
			    NodeId id = (NodeId)nodePath[0];
			    if (this.rootNodes.ContainsKey(id))
			    {
				    node = this.rootNodes[id];
				    nodes = node.Nodes;
			    }
            }

            if (node == null)
            {
                node = FindSubNode(this.Nodes, nodePath[0]);
                if (node != null)
                    nodes = node.Nodes;
            }

            if (nodes != null)
            {
                for (int i = 1; i < nodePath.Length; i++)
                {
                    node = FindSubNode(nodes, nodePath[i]);
                    if (node == null)
                        break;
                    nodes = node.Nodes;
                }
            }

            return node;
        }

        internal void SelectNode(NodePath nodePath)
        {
            TreeNode node = FindNode(nodePath);
            if (node != null)
                SelectedNode = node;
        }

        /// <summary>
        /// Children are visited even when their parent is collapsed, so an expanded node under a
        /// collapsed parent is still listed.
        /// </summary>
        private void GetOpenNodes(IdTreeNode n, List<string> list)
        {
            if (n.IsExpanded)
            {
                list.Add(n.GetNamePath().ToString());
            }
            foreach (TreeNode node in n.Nodes)
            {
                IdTreeNode idNode = node as IdTreeNode;
                if (idNode != null)
                    GetOpenNodes(idNode, list);
            }
        }

        /// <summary>
        /// Id sent with the query. It is the node Id for a file-system node with a positive Id, or
        /// for a remote node with a non-empty Value, and -1 otherwise.
        /// </summary>
        public int CurrentPathId
        {
            get
            {
                int id = -1;
                if (CurrentRootNodeId == NodeId.FileSystem && CurrentRootNode != CurrentNode && CurrentNode.Id > 0)
                {
                    id = CurrentNode.Id;
                }
                else if (CurrentRootNodeId == NodeId.RemoteModels && CurrentNode.Value != null && CurrentNode.Value.Length > 0)
                {
                    id = CurrentNode.Id;
                }
                return id;
            }
        }

        /// <summary>
        /// True under Components, under FileSystem and RemoteModels, and for a model-list node
        /// other than the root and the two action nodes. The other three Include* properties use
        /// the same model-list and location conditions and differ only in their own root.
        /// </summary>
        public bool IncludeComponents
        {
            get
            {
                if (CurrentRootNodeId == NodeId.Components ||
                    (CurrentRootNodeId == NodeId.ModelLists && this.CurrentRootNode != this.CurrentNode  && this.currentNode.Id != (int)NodeId.NewModelList && this.currentNode.Id != (int)NodeId.CreateComponentPackage) ||
                    CurrentRootNodeId == NodeId.FileSystem ||
                    CurrentRootNodeId == NodeId.RemoteModels)
                {
                    return true;
                }
                
                return false;
            }
        }

        public bool IncludeLayouts
        {
            get
            {
                if (CurrentRootNodeId == NodeId.Layouts ||
                    (CurrentRootNodeId == NodeId.ModelLists && this.CurrentRootNode != this.CurrentNode && this.currentNode.Id != (int)NodeId.NewModelList && this.currentNode.Id != (int)NodeId.CreateComponentPackage) ||
                    CurrentRootNodeId == NodeId.FileSystem ||
                    CurrentRootNodeId == NodeId.RemoteModels)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// False only under RemoteModels. IncludeRemote is false only under FileSystem, so both are
        /// true under the other roots and when nothing is selected.
        /// </summary>
        public bool IncludeLocal
        {
            get
            {
                return !(CurrentRootNodeId == NodeId.RemoteModels);
            }
        }

        public bool IncludeRemote
        {
            get
            {
                return !(CurrentRootNodeId == NodeId.FileSystem);
            }
        }

        public bool IncludeOtherFiles
        {
            get
            {
                if (CurrentRootNodeId == NodeId.OtherDocuments ||
                    (CurrentRootNodeId == NodeId.ModelLists && this.CurrentRootNode != this.CurrentNode && this.currentNode.Id != (int)NodeId.NewModelList && this.currentNode.Id != (int)NodeId.CreateComponentPackage) ||
                    CurrentRootNodeId == NodeId.FileSystem ||
                    CurrentRootNodeId == NodeId.RemoteModels)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IncludeComponentPackages
        {
            get
            {
                if (CurrentRootNodeId == NodeId.ComponentPackages ||
                    (CurrentRootNodeId == NodeId.ModelLists && this.CurrentRootNode != this.CurrentNode && this.currentNode.Id != (int)NodeId.NewModelList && this.currentNode.Id != (int)NodeId.CreateComponentPackage) ||
                    CurrentRootNodeId == NodeId.FileSystem ||
                    CurrentRootNodeId == NodeId.RemoteModels)
                {
                    return true;
                }

                return false;
            }
        }

        public int LayoutLevel1AttributeId
        {
            get { return layoutLevel1AttributeId; }
            set { layoutLevel1AttributeId = value; }
        }

        public int LayoutLevel1ValueId
        {
            get { return layoutLevel1ValueId; }
            set { layoutLevel1ValueId = value; }
        }

        /// <summary>
        /// -1 unless the current node is a ModelListSubNode. A ModelListSubNode's Id is passed
        /// through as it is.
        /// </summary>
        public int ModelListId
        {
            get
            {
                ModelListSubNode node = CurrentNode as ModelListSubNode;
                if (node != null)
                    return node.Id;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Undefined when the current node is not a list node. Otherwise it reports whether the
        /// list is a default one, an action node or NonDefault, the only kind that can be renamed,
        /// deleted or dropped onto.
        /// </summary>
        public DefaultModelList DefaultModelListId
        {
            get
            {
                ModelListSubNode node = CurrentNode as ModelListSubNode;
                if (node != null)
                    return node.DefaultListId;
                else
                    return DefaultModelList.Undefined;
            }
        }

        /// <summary>
        /// With nothing selected this gives an empty array, while Values gives null. Callers have
        /// to allow for both.
        /// </summary>
        public int[] ValueIds
        {
            get
            {
                if (CurrentNode != null)
                    return CurrentNode.ValueIds;
                else
                    return new int[0];
            }
        }

        public string[] Values
        {
            get
            {
                if (CurrentNode != null)
                    return CurrentNode.Values;
                else
                    return null;
            }
        }

        /// <summary>
        /// True when a web-site child with a URL is selected. The web root's Value is "", so the
        /// root yields false.
        /// </summary>
        public bool WebBrowserView
        {
            get
            {
                return (CurrentRootNodeId == NodeId.WebSites && CurrentNode.Value.Length > 0);
            }
        }

        #endregion

        #region Constructor / Event Handlers

        /// <summary>
        /// Only wires the timer. Nothing works until Initialize has been called.
        /// </summary>
        public EcatTree()
        {
            this.timerUpdate.Tick += new EventHandler(TimerEventProcessor);
            this.timerUpdate.Interval = 1000;
        }

        /// <summary>
        /// Stopping first makes the timer fire once per Start.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            this.timerUpdate.Stop();
            this.nodesPopulate.Populate();
        } 

        /// <summary>
        /// The drag event gives screen coordinates, which are turned into client coordinates for
        /// GetNodeAt. It returns null over empty space or over a node that is not an IdTreeNode.
        /// </summary>
        private IdTreeNode GetDragNode(DragEventArgs e)
        {
            Point dragPoint = this.PointToClient(new Point(e.X, e.Y));
            TreeNode targetNode = GetNodeAt(dragPoint);
            if (targetNode != null)
            {
                IdTreeNode node = targetNode as IdTreeNode;
                if (node != null)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Builds the context menu once. The order of AddRange is the display order.
        /// SetContextMenuItemVisibility decides which items show on each right-click, so the
        /// initial Visible = false on rename and scan applies only until the first right-click.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            contextMenu = new ContextMenuStrip();

            this.miDeleteModelList = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeleteModelList.Name = "miDelete";
            this.miDeleteModelList.Size = new System.Drawing.Size(261, 24);
            this.miDeleteModelList.Text = EcatUc.ActionDeleteModelList;
            this.miDeleteModelList.Click += new System.EventHandler(this.miDeleteModelList_Click);

            this.miAddWebSite = new System.Windows.Forms.ToolStripMenuItem();
            this.miAddWebSite.Name = "miAddWebSite";
            this.miAddWebSite.Size = new System.Drawing.Size(261, 24);
            this.miAddWebSite.Text = EcatUc.ActionAddWebSite;
            this.miAddWebSite.Click += new System.EventHandler(this.miAddWebSite_Click);

            this.miRemoveWebSite = new System.Windows.Forms.ToolStripMenuItem();
            this.miRemoveWebSite.Name = "miRemoveWebSite";
            this.miRemoveWebSite.Size = new System.Drawing.Size(261, 24);
            this.miRemoveWebSite.Text = EcatUc.MenuItemRemoveWebSite;
            this.miRemoveWebSite.Click += new System.EventHandler(this.miRemoveWebSite_Click);

            this.miCreateComponentPackage = new System.Windows.Forms.ToolStripMenuItem();
            this.miCreateComponentPackage.Name = "miCreateComponentPackage";
            this.miCreateComponentPackage.Size = new System.Drawing.Size(261, 24);
            this.miCreateComponentPackage.Text = EcatUc.ActionCreatePackage;
            this.miCreateComponentPackage.Click += new System.EventHandler(this.miCreateComponentPackage_Click);

            this.miCreateComponentPackageLocal = new System.Windows.Forms.ToolStripMenuItem();
            this.miCreateComponentPackageLocal.Name = "miCreateComponentPackageLocal";
            this.miCreateComponentPackageLocal.Size = new System.Drawing.Size(261, 24);
            this.miCreateComponentPackageLocal.Text = EcatUc.ActionCreatePackage;
            this.miCreateComponentPackageLocal.Click += new System.EventHandler(this.miCreateComponentPackageLocal_Click);

            this.miCreateComponentPackageRemote = new System.Windows.Forms.ToolStripMenuItem();
            this.miCreateComponentPackageRemote.Name = "miCreateComponentPackageRemote";
            this.miCreateComponentPackageRemote.Size = new System.Drawing.Size(261, 24);
            this.miCreateComponentPackageRemote.Text = EcatUc.ActionCreatePackage;
            this.miCreateComponentPackageRemote.Click += new System.EventHandler(this.miCreateComponentPackageRemote_Click);

            this.miInstallComponentPackage = new System.Windows.Forms.ToolStripMenuItem();
            this.miInstallComponentPackage.Name = "miInstallComponentPackage";
            this.miInstallComponentPackage.Size = new System.Drawing.Size(261, 24);
            this.miInstallComponentPackage.Text = EcatUc.MenuItemInstallPackage;
            this.miInstallComponentPackage.Click += new System.EventHandler(this.miInstallComponentPackage_Click);

            this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpen.Name = "miOpenInExplorer";
            this.miOpen.Size = new System.Drawing.Size(261, 24);
            this.miOpen.Text = EcatUc.MenuItemOpenInExplorer;
            this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
            
            this.miRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.miRefresh.Name = "miRefresh";
            this.miRefresh.Size = new System.Drawing.Size(261, 24);
            this.miRefresh.Text = EcatUc.MenuItemRefresh;
            this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
            
            this.miSynchronizeRemoteDb = new System.Windows.Forms.ToolStripMenuItem();
            this.miSynchronizeRemoteDb.Name = "miSynchronizeRemoteDb";
            this.miSynchronizeRemoteDb.Size = new System.Drawing.Size(261, 24);
            this.miSynchronizeRemoteDb.Text = EcatUc.MenuItemSynchronize;
            this.miSynchronizeRemoteDb.Click += new System.EventHandler(this.miSynchronizeRemoteDb_Click);
            
            this.miRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miRename.Name = "miRename";
            this.miRename.Size = new System.Drawing.Size(261, 24);
            this.miRename.Text = EcatUc.MenuItemRename;
            this.miRename.Click += new System.EventHandler(this.miRename_Click);
            this.miRename.Visible = false;

            this.miScanFileSystem = new System.Windows.Forms.ToolStripMenuItem();
            this.miScanFileSystem.Name = "miScanFileSystem";
            this.miScanFileSystem.Size = new System.Drawing.Size(261, 24);
            this.miScanFileSystem.Text = EcatUc.MenuItemScanFileSystem;
            this.miScanFileSystem.Click += new System.EventHandler(this.miScanFileSystem_Click);
            this.miScanFileSystem.Visible = false;

            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.miAddWebSite,
                                                                                       this.miCreateComponentPackage,
                                                                                       this.miCreateComponentPackageLocal,
                                                                                       this.miCreateComponentPackageRemote,
                                                                                       this.miDeleteModelList,
                                                                                       this.miInstallComponentPackage,
                                                                                       this.miOpen,
                                                                                       this.miRefresh,
                                                                                       this.miRemoveWebSite,
                                                                                       this.miSynchronizeRemoteDb,
                                                                                       this.miRename,
                                                                                       this.miScanFileSystem});
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Ids not in rootNodes are ignored, and adding or removing twice has no further effect,
        /// because Contains is checked first.
        /// </summary>
        internal void SetNodeVisible(NodeId rootNodeId, bool visible)
        {
            if (!rootNodes.ContainsKey(rootNodeId))
                return;
            if (!visible)
            {
                if (this.Nodes.Contains(this.rootNodes[rootNodeId]))
                {
                    this.Nodes.Remove(this.rootNodes[rootNodeId]);
                }
            }
            else
            {
                if (!this.Nodes.Contains(this.rootNodes[rootNodeId]))
                {
                    this.Nodes.Add(this.rootNodes[rootNodeId]);
                }
            }
        }

        /// <summary>
        /// Must run only once: a second call would throw on the duplicate rootNodes keys. When the
        /// database is not initialized it returns before creating any node, and the node fields
        /// stay null.
        /// </summary>
        private void InitialPopulate()
        {
            if (!db.IsInitialized)
            {
                return;
            }

            PopulateShellImageList();

            this.nodeComponents = new ComponentsNode(EcatUc.LabelRootComponents, this, ecatUserControl, db);
			this.nodeComponents.AddId((int)NodeId.Components);
			this.nodeComponents.ImageIndex = (int)ShellImageId.ClosedFolder;
			this.nodeComponents.SelectedImageIndex = (int)ShellImageId.OpenFolder;
			this.rootNodes.Add(NodeId.Components, this.nodeComponents);

            this.nodeLayouts = new LayoutsNode(EcatUc.LabelRootLayouts, this, ecatUserControl, db);
			this.nodeLayouts.AddId((int)NodeId.Layouts);
			this.nodeLayouts.ImageIndex = (int)ShellImageId.ClosedFolder;
			this.nodeLayouts.SelectedImageIndex = (int)ShellImageId.OpenFolder;
			this.rootNodes.Add(NodeId.Layouts, this.nodeLayouts);

            this.nodeComponentPackages = new ComponentPackagesNode(EcatUc.LabelRootPackages, this, db);
			this.nodeComponentPackages.AddId((int)NodeId.ComponentPackages);
			this.nodeComponentPackages.ImageIndex = (int)ShellImageId.ClosedFolder;
			this.nodeComponentPackages.SelectedImageIndex = (int)ShellImageId.OpenFolder;
			this.rootNodes.Add(NodeId.ComponentPackages, this.nodeComponentPackages);

            this.nodeOtherDocuments = new OtherDocumentsNode(EcatUc.LabelRootOtherDocs, this, db);
			this.nodeOtherDocuments.AddId((int)NodeId.OtherDocuments);
			this.nodeOtherDocuments.ImageIndex = (int)ShellImageId.ClosedFolder; ;
			this.nodeOtherDocuments.SelectedImageIndex = (int)ShellImageId.OpenFolder;
			this.rootNodes.Add(NodeId.OtherDocuments, this.nodeOtherDocuments);

			this.nodeModelLists = new ModelListNode(EcatUc.LabelRootModelLists, this, db);
			this.nodeModelLists.AddId((int)NodeId.ModelLists);
			this.nodeModelLists.ImageIndex = (int)ShellImageId.FavoritsClosed;
			this.nodeModelLists.SelectedImageIndex = (int)ShellImageId.FavoritsOpen;
			this.rootNodes.Add(NodeId.ModelLists, this.nodeModelLists);

            this.nodeWebSites = new WebSitesNode(EcatUc.LabelRootWeb, this, db);
            this.nodeWebSites.Value = "";
            this.nodeWebSites.ImageIndex = (int)ShellImageId.WebFolder;
            this.nodeWebSites.SelectedImageIndex = (int)ShellImageId.WebFolder;
            this.nodeWebSites.AddId((int)NodeId.WebSites);
            this.rootNodes.Add(NodeId.WebSites, this.nodeWebSites);

			this.nodeFileSystem = new FileSystemNode(EcatUc.LabelRootLocal, ecatUserControl);
			this.nodeFileSystem.AddId((int)NodeId.FileSystem);
			this.nodeFileSystem.ImageIndex = (int)ShellImageId.LocalFolder;
			this.nodeFileSystem.SelectedImageIndex = (int)ShellImageId.LocalFolderOpen;
			this.rootNodes.Add(NodeId.FileSystem, this.nodeFileSystem);
            
            this.nodeRemoteModels = new RemoteModelsNode(EcatUc.LabelRootRemote, this, db);
			this.nodeRemoteModels.AddId((int)NodeId.RemoteModels);
			this.nodeRemoteModels.ImageIndex = (int)ShellImageId.RemoteFolder;
			this.nodeRemoteModels.SelectedImageIndex = (int)ShellImageId.RemoteFolder;
			this.rootNodes.Add(NodeId.RemoteModels, this.nodeRemoteModels);

            // GetAttributeId returns 0 when no attribute has this name, which is what the
            // following test relies on.
            layoutLevel1AttributeId = db.GetAttributeId("Industry");

            // Falls back to the translated Industry attribute name.
            if (layoutLevel1AttributeId == 0)
            {
                layoutLevel1AttributeId = db.GetAttributeId(AttributeNames.Industry);
            }
            // Components and ComponentPackages are not filled here. Components waits for
            // PopulateComponents to supply its attribute ids.
            nodeLayouts.Populate();
            nodeModelLists.Populate();
            nodeFileSystem.Populate();
            nodeRemoteModels.Populate();
            nodeWebSites.Populate();

            nodeOtherDocuments.Populate();

        }

        /// <summary>
        /// Returns an empty path when nothing, or a node that is not an IdTreeNode, is selected.
        /// SelectNode then finds nothing and keeps the selection.
        /// </summary>
        internal NodePath GetSelectedNodePath()
        {
            if (SelectedNode != null)
            {
                IdTreeNode node = SelectedNode as IdTreeNode;
                if (node != null)
                    return node.GetNamePath();
            }

            return new NodePath();
        }

        /// <summary>
        /// An ArgumentException from the assignment is ignored, and the previous selection stays.
        /// </summary>
        internal void SelectFirstRootNode()
        {
            if (this.Nodes.Count > 0)
            {
                try
                {
                    SelectedNode = this.Nodes[0];
                }
                catch (ArgumentException)
                {
                }
            }
        }

        private void miInstallComponentPackage_Click(object sender, EventArgs e)
        {
            IdTreeNode node = this.contextAccessedNode;
            if (node != null && node.RootNode.Id == (int)NodeId.ComponentPackages)
            {
                throw new Exception("Unimplemented");
            }
        }

        /// <summary>
        /// Acts only on list nodes. Besides the list's Id and DefaultListId, it passes SourcePath
        /// so that lists read from a file can be packaged as well.
        /// </summary>
        private void miCreateComponentPackage_Click(object sender, EventArgs e)
        {
            if (ContextAccessedNode != null)
            {
                ModelListSubNode listNode = ContextAccessedNode as ModelListSubNode;
                if (listNode != null)
                {
                    string fileName = GetFileNameFromUser(((ResolutionInterface)db).GetAbsoluteUrl("$My Layouts", ""));
                    if (fileName != null)
                        ecatUserControl.CreateComponentPackageFromModelList(fileName, listNode.Id, listNode.DefaultListId, listNode.SourcePath);
                }
            }
        }

        /// <summary>
        /// The right-clicked file-system node's Value is passed as the folder to package.
        /// </summary>
        private void miCreateComponentPackageLocal_Click(object sender, EventArgs e)
        {
            if (ContextAccessedNode != null)
            {
                IdTreeNode rootNode = ContextAccessedNode;
                if (rootNode != null)
                {
                    string fileName = GetFileNameFromUser(((ResolutionInterface)db).GetAbsoluteUrl("$My Layouts", ""));
                    if (fileName != null)
                        this.ecatUserControl.CreateComponentPackageFromLocalDirectory(fileName, rootNode.Value);
                }
            }
        }

        /// <summary>
        /// Remote nodes are identified by Id, which is passed as the directory id. The name is read
        /// back from the dialog, which GetFileNameFromUser has just filled.
        /// </summary>
        private void miCreateComponentPackageRemote_Click(object sender, EventArgs e)
        {
            if (ContextAccessedNode != null)
            {
                IdTreeNode idNode = ContextAccessedNode;
                if (idNode != null) 
                {
                    string fileName = GetFileNameFromUser(((ResolutionInterface)db).GetAbsoluteUrl("$My Layouts", ""));
                    if (fileName != null)
                    {
                        fileName = this.ecatUserControl.SaveFileDialog.FileName;
                        ecatUserControl.CreateComponentPackageFromRemoteDirectory(fileName, idNode.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the initial directory only when the dialog has none and the resolved default exists
        /// on disk. Once set, the last directory used is kept for later calls. FileName is cleared
        /// so no earlier name is suggested. It returns null when the user cancels.
        /// </summary>
        private string GetFileNameFromUser(String defaultInitialDirectory)
        {
            String result = null;
            String initialDirectory = ecatUserControl.SaveFileDialog.InitialDirectory;
            if (initialDirectory == null || initialDirectory.Length == 0)
            {
                try
                {
                    initialDirectory = defaultInitialDirectory;
                }
                catch(Exception)
                { 
                }
                if(Directory.Exists(helpers.UrlToPath(initialDirectory)))
                {
                    ecatUserControl.SaveFileDialog.InitialDirectory = initialDirectory;
                }
            }

            ecatUserControl.SetSaveFileDialogFilter(true);
            ecatUserControl.SaveFileDialog.FileName = "";
            if (this.ecatUserControl.SaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                result = this.ecatUserControl.SaveFileDialog.FileName;
            }
            return result;
        }

        /// <summary>
        /// Only NonDefault lists are removed, and only after a Yes in the confirmation.
        /// Repopulating afterwards drops the removed node from the tree.
        /// </summary>
        private void miDeleteModelList_Click(object sender, EventArgs e)
        {
            if (ContextAccessedNode != null)
            {
                ModelListSubNode listNode = ContextAccessedNode as ModelListSubNode;
                if (listNode != null && listNode.DefaultListId == DefaultModelList.NonDefault)
                {
                    if (MessageBox.Show(EcatUc.PromptConfirmDeleteModelList, EcatUc.HeaderConfirmDelete, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        db.RemoveModelList(listNode.Id);
                        nodeModelLists.Populate();
                    }
                }
            }
        }

        /// <summary>
        /// Reads SelectedNode rather than ContextAccessedNode. A right mouse-down has already
        /// selected the node under the pointer, so from the menu the two are the same node.
        /// BeginEdit leads to EcatTree_BeforeLabelEdit and then EcatTree_AfterLabelEdit, which
        /// stores the new name.
        /// </summary>
        private void miRename_Click(object sender, EventArgs e)
        {
            if (SelectedNode != null)
            {
                ModelListSubNode listNode = SelectedNode as ModelListSubNode;
                if (listNode != null)
                {
                    if (listNode.DefaultListId == DefaultModelList.NonDefault && !listNode.IsEditing)
                    {
                        listNode.BeginEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the URL with the shell's default handler. A Win32Exception, such as when no
        /// program is registered for it, is ignored.
        /// </summary>
        private void miOpen_Click(object sender, EventArgs e)
        {
            if (ContextAccessedNode != null)
            {
                IdTreeNode idNode = ContextAccessedNode;
                if (idNode != null && helpers.IsUrl(idNode.Value))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(idNode.Value);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
            }
        }

        private void miScanFileSystem_Click(object sender, EventArgs e)
        {
            this.ecatUserControl.RescanFileSystem();
        }

        /// <summary>
        /// Applies only to non-root remote nodes, whose Id is used as the list id to synchronize.
        /// </summary>
        private void miSynchronizeRemoteDb_Click(object sender, EventArgs e)
        {
            IdTreeNode idNode = ContextAccessedNode;
            if (idNode != null && idNode.RootNode.Id == (int)NodeId.RemoteModels && idNode != idNode.RootNode)
            {
                int listId = idNode.Id;
                this.ecatUserControl.SynchronizeRemoteDb(listId);
                MessageBox.Show("Update is scheduled to be performed by a background service.");
            }
        }

        /// <summary>
        /// Does nothing before the window handle exists. When called from another thread it
        /// re-enters itself on the UI thread through Invoke. The selection is saved as a path and
        /// found again afterwards, because repopulating can replace node objects. EndUpdate sits in
        /// a finally block so that the update depth stays balanced when a refresh throws.
        /// </summary>
        internal void RefreshAll()
        {
            if (!this.IsHandleCreated)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidDelegate(RefreshAll));
            }
            else
            {
                try
        		{
                    NodePath path = GetSelectedNodePath();
                    BeginUpdate();
                    try
                    {
        			flagUpdate = true;
        			// Goes through rootNodes rather than Nodes, so hidden roots are refreshed too.
        			foreach (IdTreeNode node in this.rootNodes.Values)
        			{
        				RefreshNode(node);
        			}
                    }
                    finally
                    {
        			EndUpdate();
                    }
        
        			SelectNode(path);
                }
                catch(Exception e)
                {
                    helpers.LogError("EcatTree::RefreshAll", e);
                }
			}
		}

        /// <summary>
        /// Refreshes whatever populable node contains the given one, not the node itself.
        /// NeedSearch is set for any non-null node, even when nothing was repopulated, so the
        /// results are queried again.
        /// </summary>
        private void RefreshNode(IdTreeNode node)
        {
            if (node != null)
            {
                PopulableIdTreeNode populableParent = node.FindPopulableParentNode();

                if (populableParent != null)
                {
                    // The node is matched by its displayed text. Only this node's refresh can go
                    // through the timer, and only while flagUpdate is set.
                    if (populableParent.Text.CompareTo("Local File System") == 0 && this.flagUpdate == true)
                    {
                        nodesPopulate = populableParent;
                        flagUpdate = false;
                        timerUpdate.Start();
                    }
                    else
                        populableParent.Populate();
                }

                this.ecatUserControl.NeedSearch = true;
   
            }
        }

        /// <summary>
        /// Saves the selected path first and selects it again afterwards, because repopulating can
        /// remove the selected node.
        /// </summary>
        private void miRefresh_Click(object sender, EventArgs e)
        {
            if (ContextAccessedNode != null)
            {
                NodePath path = GetSelectedNodePath();
                IdTreeNode  node = ContextAccessedNode;
                RefreshNode(node);

                this.SelectNode(path);
            }
        }

        /// <summary>
        /// Removes a child site by Id after confirmation, repopulates the web root and drops the
        /// site from eCatWeb under the node's text.
        /// </summary>
        private void miRemoveWebSite_Click(object sender, EventArgs e)
        {
            IdTreeNode idNode = ContextAccessedNode;
            if (idNode != null && idNode.RootNode.Id == (int)NodeId.WebSites && idNode != idNode.RootNode)
            {
                if (MessageBox.Show(EcatUc.PromptConfirmRemoveWebSite, EcatUc.HeaderConfirmRemove, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    db.RemoveWebSite(idNode.Id);
                    this.nodeWebSites.Populate();
                    if (this.eCatWeb.ContainsKey(idNode.Text))
                        this.eCatWeb.Remove(idNode.Text);
                }
            }
        }

        /// <summary>
        /// Available on any node under WebSites, the root included. The form is cleared before it
        /// is shown because the same instance is reused.
        /// </summary>
        private void miAddWebSite_Click(object sender, EventArgs e)
        {
            IdTreeNode idNode = ContextAccessedNode;
            if (idNode != null && idNode.RootNode.Id == (int)NodeId.WebSites)
            {
                this.addWebSiteForm.Clear();
                this.addWebSiteForm.StartPosition = FormStartPosition.CenterParent;
                if (this.addWebSiteForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    db.AddWebSite(this.addWebSiteForm.NameOfTheWebPage, this.addWebSiteForm.UrlOfTheWebPage);
                    this.nodeWebSites.Populate();
                }
            }
        }

        private void OnAfterCollapse(object sender, TreeViewEventArgs e)
        {
        }

        private void OnAfterExpand(object sender, TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Appends to the list given to Initialize. ShellImageId depends on this exact order and on
        /// the list being empty beforehand.
        /// </summary>
        private void PopulateShellImageList()
        {
            Size sz = new Size(16, 16);
            ImageList.Images.Add(Ecathelpers.LoadIcon("action.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("action.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("action.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("favorits.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("info.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("list.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("rightarrow.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("search.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("trash.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("unavailable.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("web.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Browse_Folder_Closed.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Browse_Folder_Open.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("package.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Add_new_list.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Conflict_folder.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Conflict_list.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Favorits_closed.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Favorits_open.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Local_folder.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Remote_folder.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Remote_list.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Web_folder.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Web_list.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Local_folder_open.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Conflict_folder_open.ico", sz));
            ImageList.Images.Add(Ecathelpers.LoadIcon("Add_new_list.ico", sz));
        }

        /// <summary>
        /// Hides every item first, so each right-click starts from a clean state, then shows the
        /// items that fit the node's root. Model-list nodes other than the "Add list" node get
        /// package creation; rename and delete also need a NonDefault list without SourcePath.
        /// Refresh shows under FileSystem always and under other roots only when a populable parent
        /// exists.
        /// </summary>
        private void SetContextMenuItemVisibility(IdTreeNode node)
        {
            miDeleteModelList.Visible = false;
            miCreateComponentPackage.Visible = false;
            miCreateComponentPackageLocal.Visible = false;
            miCreateComponentPackageRemote.Visible = false;
            miInstallComponentPackage.Visible = false;
            miOpen.Visible  = false;
            miRemoveWebSite.Visible = false;
            miAddWebSite.Visible = false;
            miRefresh.Visible = false;
		    miSynchronizeRemoteDb.Visible = false;
            miScanFileSystem.Visible = false;
            miRename.Visible = false;

            if (node.RootNode.Id == (int)NodeId.ModelLists && node != node.RootNode && node.Id != (int)NodeId.NewModelList)
            {
                ModelListSubNode listNode = node as ModelListSubNode;
                if (listNode != null && listNode.DefaultListId == DefaultModelList.NonDefault && listNode.SourcePath == null)
                {
                    miDeleteModelList.Visible = true;
                    miRename.Visible = true;
                }

                miCreateComponentPackage.Visible = true;
            }

            if (helpers.IsUrl(node.Value))
            {
                miOpen.Visible = true;
            }

            if (node.RootNode.Id == (int)NodeId.RemoteModels && node != node.RootNode)
            {
                miSynchronizeRemoteDb.Visible = true;
                miCreateComponentPackageRemote.Visible = true;
            }

            if (node.RootNode.Id == (int)NodeId.WebSites)
            {
                miAddWebSite.Visible = true;

                WebSitesSubNode websitesNodeVisible = node as WebSitesSubNode;
                // Sites flagged FromRegistry cannot be removed from the menu, and neither can the
                // web root.
                if (websitesNodeVisible != null && websitesNodeVisible != websitesNodeVisible.RootNode && !websitesNodeVisible.FromRegistry)
                {
                    miRemoveWebSite.Visible = true;
                }
            }

            if (node.RootNode.Id == (int)NodeId.ComponentPackages && node != node.RootNode)
            {
                miInstallComponentPackage.Visible = true;
            }

            if (node.RootNode.Id == (int)NodeId.FileSystem)
            {
                miRefresh.Visible = true;
                miScanFileSystem.Visible = true;
                if (node != node.RootNode) 
                {
                    miCreateComponentPackageLocal.Visible = true;
                }
            }
            else
            {
                if (node.FindPopulableParentNode() != null)
                    miRefresh.Visible = true;
            }
        }

        /// <summary>
        /// Dropping onto a NonDefault list adds models, either from the "VcSimModelIds" id list or
        /// from a dropped "UniformResourceLocator" that names a model file the database knows (id
        /// &gt; 0). Dropping onto a web-site node opens the add-site form with the URL filled in.
        /// Any other target ignores the drop.
        /// </summary>
        private void treeView_DragDrop(object sender, DragEventArgs e)
        {
            IdTreeNode dragNode = GetDragNode(e);
            ModelListSubNode listNode = dragNode as ModelListSubNode;
            if (listNode != null && listNode.DefaultListId == DefaultModelList.NonDefault)
            {
                if (e.Data.GetDataPresent("VcSimModelIds"))
                {
                    List<int> ids = (List<int>)e.Data.GetData("VcSimModelIds");
                    foreach (int id in ids)
                    {
                        this.db.AddModelToModelList(listNode.Id, id);
                    }
                }
                else if (e.Data.GetDataPresent("UniformResourceLocator"))
                {
                    Stream urlStream = e.Data.GetData("UniformResourceLocator") as Stream;
                    if (urlStream != null)
                    {
                        StreamReader reader = new StreamReader(urlStream);

                        string url = null;
                        try
                        {
                            url = reader.ReadLine();
                        }
                        catch (IOException)
                        { }

                        reader.Close();

                        if (url != null)
                        {
                            if (url.Contains(char.MinValue.ToString()))
                                url = url.Substring(0, url.IndexOf(char.MinValue));
                            if (helpers.IsVcmFile(url))
                            {
                                int id = this.db.GetModelIdByUrl(url);
                                if (id > 0)
                                    this.db.AddModelToModelList(listNode.Id, id);
                            }
                        }
                    }
                }
            }
            else if (dragNode.RootNode.Id == (int)NodeId.WebSites)
            {
                if (e.Data.GetDataPresent("UniformResourceLocator"))
                {
                    Stream urlStream = e.Data.GetData("UniformResourceLocator") as Stream;
                    if (urlStream != null)
                    {
                        StreamReader reader = new StreamReader(urlStream);

                        string url = null;
                        try
                        {
                            // This branch reads the whole stream and does no NUL trimming. It
                            // relies on helpers.IsUrl to judge the result.
                            url = reader.ReadToEnd();
                        }
                        catch (IOException)
                        { }

                        reader.Close();

                        if (url != null && helpers.IsUrl(url))
                        {
                            this.addWebSiteForm.Clear();
                            this.addWebSiteForm.UrlOfTheWebPage = url;
                            this.addWebSiteForm.StartPosition = FormStartPosition.CenterParent;
                            if (this.addWebSiteForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                db.AddWebSite(this.addWebSiteForm.NameOfTheWebPage, this.addWebSiteForm.UrlOfTheWebPage);
                                this.nodeWebSites.Populate();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the two formats that DragDrop handles set an effect. Any other data keeps the value
        /// left by DragLeave.
        /// </summary>
        private void treeView_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("VcSimModelIds") || e.Data.GetDataPresent("UniformResourceLocator"))
            {
                currentEffect = DragDropEffects.Move | DragDropEffects.Link;
            }
        }

        private void treeView_DragLeave(object sender, System.EventArgs e)
        {
            currentEffect = DragDropEffects.None;
        }

        /// <summary>
        /// The effect is reset to None on every call and granted only over list nodes that are
        /// NonDefault or AddNewList, or over any node under WebSites.
        /// </summary>
        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            if (dragOverBusy)
                return;

            dragOverBusy = true;
            
            e.Effect = DragDropEffects.None;
            IdTreeNode dragNode = GetDragNode(e);
			if (dragNode != null)
			{
				ModelListSubNode listNode = dragNode as ModelListSubNode;
                if (listNode != null)
                {
                    if (listNode.DefaultListId == DefaultModelList.NonDefault || listNode.DefaultListId == DefaultModelList.AddNewList)
                    {
					    e.Effect = this.currentEffect;
                    }
                }
                if (dragNode.RootNode.Id == (int)NodeId.WebSites)
                {
					e.Effect = this.currentEffect;
                }
			}

			Point dragPoint = this.PointToClient(new Point(e.X, e.Y));
            try
            {
                // Within 20 pixels of the bottom edge it sends message 277 with wParam 1, within
                // 20 pixels of the top with wParam 0. Example: with Height 300, a pointer at Y =
                // 285 takes the first branch. A failure is logged and the drag goes on.
                if (dragPoint.Y + 20 > this.Height)
                {
                    SendMessage(this.Handle, 277, 1, 0);
                }
                else if (dragPoint.Y - 20 < 0)
                {
                    SendMessage(this.Handle, 277, 0, 0);
                }
            }
            catch(Exception err)
            {
                helpers.LogError("EcatTree.treeView_DragOver SendMessage", err);
            }

            dragOverBusy = false;
        }

        /// <summary>
        /// Selects the dragged node, then runs the same model query the current-node properties
        /// describe, with an empty search text. It collects the "_Id_0_" and "Url_0_" columns of
        /// every row into a data object, so dragging a folder or list carries all its models.
        /// </summary>
        private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            IdTreeNode node = e.Item as IdTreeNode;
            SelectedNode = node;

            if (node != null)
            {
                DbDataReader dbReader = this.db.GetModelsReader(
                    "",
                    IncludeComponents,
                    IncludeLayouts,
                    IncludeOtherFiles,
                    IncludeComponentPackages,
                    AttributeIds,
                    Values,
                    ModelListId,
                    CurrentUrlPath,
                    CurrentPathId,
                    this.ecatUserControl.UserId,
                    IncludeLocal,
                    IncludeRemote);

                if (dbReader != null)
                {
                    List<int> id = new List<int>();
                    List<string> url = new List<string>();
                    while (dbReader.Read())
                    {
                        id.Add((int)dbReader["_Id_0_"]);
                        url.Add((string)dbReader["Url_0_"]);
                    }
                    dbReader.Close();
                    DataObject data = DragDropHelper.GetModelDataObject(null, null, id, url.ToArray());
                    this.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                }
            }
        }

        /// <summary>
        /// A right-click selects the node under the pointer before the menu opens. Over empty space
        /// the selection is cleared.
        /// </summary>
        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = GetNodeAt(e.X, e.Y);
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Set on any mouse-up and never reset apart from the brief change around repopulating in
        /// NodeSelected. So after the first click NodeSelected treats later selections as
        /// mouse-driven too.
        /// </summary>
        bool mouseClicked = false;
        private void treeView_MouseUp(object sender, MouseEventArgs e)
        {
            mouseClicked = true;
            if (e.Button == MouseButtons.Right)
            {
                TreeNode targetNode = GetNodeAt(e.X, e.Y);
                IdTreeNode node = targetNode as IdTreeNode;
                if (node != null)
                {
                    contextAccessedNode = node;
                    SetContextMenuItemVisibility(contextAccessedNode);

                    this.contextMenu.Show(this, e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// Stores both attribute ids and their labels before repopulating, because the Components
        /// node is filled from the level properties.
        /// </summary>
        internal void PopulateComponents(int attributeId1, int attributeId2,
            string attributeText1, string attributeText2)
        {
            componentLevel1AttributeId = attributeId1;
            componentLevel2AttributeId = attributeId2;
            componentLevel1AttributeText = attributeText1;
            componentLevel2AttributeText = attributeText2;
            this.nodeComponents.Populate();
        }

        internal void SetProgressBarInfo(double value, string message)
        {
            ecatUserControl.SetProgressBarInfo(value, message);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Nested calls are allowed. Only the outermost one detaches the sorter and calls the base
        /// method, so nodes added during the update keep insertion order.
        /// </summary>
        public void BeginUpdate()
        {
            if (updateOnCounter == 0)
            {
                if (this.TreeViewNodeSorter != null)
                {
                    this.disabledTreeViewSorter = this.TreeViewNodeSorter;
                }
                this.TreeViewNodeSorter = null;
                base.BeginUpdate();
            }
            updateOnCounter++;
        }

        /// <summary>
        /// Only the call that ends the outermost update calls the base method and puts the sorter
        /// back; assigning TreeViewNodeSorter sorts the whole tree once. Every BeginUpdate needs
        /// exactly one EndUpdate.
        /// </summary>
        public void EndUpdate()
        {
            if (updateOnCounter == 1)
            {
                base.EndUpdate();
                this.TreeViewNodeSorter = this.disabledTreeViewSorter;
            }
            updateOnCounter--;
        }

        /// <summary>
        /// Joins the texts from the root down to the selected node with "-&gt;". Example: "Model
        /// Lists-&gt;Chairs". With nothing selected it returns "".
        /// </summary>
        public string GetPathString()
        {
            string result = "";
            if (SelectedNode != null)
            {
                TreeNode node = SelectedNode;
                StringBuilder sb = new StringBuilder(node.Text);
                while (node.Parent != null)
                {
                    node = node.Parent;
                    sb.Insert(0, node.Text + "->");
                }
                result = sb.ToString();
            }

            return result;
        }

        public bool HasNodeSelected()
        {
            return (SelectedNode != null);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The order matters. The database and user control are stored first because
        /// InitializeComponent and InitialPopulate use them. The image list is assigned before
        /// PopulateShellImageList adds to it. The handlers are attached last, so populating raises
        /// none of them. Calling it twice would attach every handler twice.
        /// </summary>
        public void Initialize(EcatDbInterface db, EcatUserControl ecatUserControl, ImageList imageListShell)
        {
            this.db = db;
            this.ecatUserControl = ecatUserControl;
            this.ImageList = imageListShell;

            this.TreeViewNodeSorter = new EcatTreeNodeSorter();

            this.addWebSiteForm = new AddWebSiteForm(this.ecatUserControl, ecatUserControl.ControlBackgroundColor, ecatUserControl.WindowBackgroundColor);

            this.InitializeComponent();

            this.InitialPopulate();

            LabelEdit = true;

            this.AfterCollapse += new TreeViewEventHandler(OnAfterCollapse);
            this.AfterExpand += new TreeViewEventHandler(OnAfterExpand);

            this.MouseUp += new MouseEventHandler(treeView_MouseUp);
            this.MouseDown += new MouseEventHandler(treeView_MouseDown);
            this.KeyUp += new KeyEventHandler(EcatTree_KeyUp_New);
            this.AfterLabelEdit += new NodeLabelEditEventHandler(EcatTree_AfterLabelEdit);
            this.BeforeLabelEdit += new NodeLabelEditEventHandler(EcatTree_BeforeLabelEdit);

            this.DragEnter += new DragEventHandler(treeView_DragEnter); 
            this.DragLeave += new EventHandler(treeView_DragLeave);
            this.DragOver += new DragEventHandler(treeView_DragOver);
            this.DragDrop += new DragEventHandler(treeView_DragDrop);
            this.ItemDrag += new ItemDragEventHandler(treeView_ItemDrag);
            this.AllowDrop = true;
        }

        /// <summary>
        /// Only NonDefault model lists can be edited. Default lists, action nodes and all other
        /// nodes cannot.
        /// </summary>
        private bool IsEditableNode(TreeNode n)
        {
            bool result = false;
            if (n != null)
            {
                ModelListSubNode listNode = n as ModelListSubNode;
                if (listNode != null && listNode.DefaultListId == DefaultModelList.NonDefault)
                {
                    result = true;
                }
            }
            return result;
        }

        private void EcatTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            e.CancelEdit = !IsEditableNode(e.Node);
        }

        /// <summary>
        /// e.Label is null when the user leaves the label unchanged or cancels. Only a non-empty
        /// new name is written to the database, under the list's Id.
        /// </summary>
        private void EcatTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (IsEditableNode(e.Node))
            {
                if (this.helpers.DefaultString(e.Label, "").Length > 0)
                {
                    ModelListSubNode node = e.Node as ModelListSubNode;
                    this.ecatUserControl.Db.RenameModelList(node.Id, e.Label);
                }
            }
        }

        /// <summary>
        /// F5 refreshes everything. Delete and F2 point contextAccessedNode at the current node and
        /// reuse the menu handlers, so deleting still asks for confirmation and renaming still
        /// checks IsEditableNode.
        /// </summary>
        private void EcatTree_KeyUp_New(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RefreshAll();
                return;
            }        
            if (e.KeyCode == Keys.Delete)
            {
                this.contextAccessedNode = CurrentNode;
                ModelListSubNode listNode = this.contextAccessedNode as ModelListSubNode;
                if (listNode != null && listNode.DefaultListId == DefaultModelList.NonDefault)
                {
                    miDeleteModelList_Click(this, null);
                }

                if (this.contextAccessedNode != null && this.contextAccessedNode.RootNode.Id == (int)NodeId.WebSites && this.contextAccessedNode != this.contextAccessedNode.RootNode)
                {
                    miRemoveWebSite_Click(this, null);
                }
            }
            else if (e.KeyCode == Keys.F2)
            {
                this.contextAccessedNode = CurrentNode;
                ModelListSubNode listNode = this.contextAccessedNode as ModelListSubNode;
                if (listNode != null && listNode.DefaultListId == DefaultModelList.NonDefault)
                {
                    miRename_Click(this, null);
                }
            }
        }

        /// <summary>
        /// Must be called after each selection change: it clears both caches and refills them from
        /// SelectedNode, and every filter property reads those caches. Problem viewers and action
        /// dialogs open only when mouseClicked is set.
        /// </summary>
        public void NodeSelected()
        {
            currentNode = null;
            this.currentRootNode = null;

            this.currentRootNode = CurrentRootNode;
            IdTreeNode dad = this.currentNode.Parent as IdTreeNode;

            if (dad != null && mouseClicked)
            {
                if(dad.Id == (int)NodeId.VcidConflicts)
                {
                    ecatUserControl.ShowProblemViewer(db.GetModelIdByVcid(currentNode.Value));
                }

                if(dad.Id == (int)NodeId.MissingDependencies)
                {
                    ecatUserControl.ShowProblemViewer(db.GetModelIdByUrl(currentNode.Value));
                }
            }

            // Clicking an action node opens its dialog and then moves the selection elsewhere: to
            // the new list after a successful create, otherwise back to the ModelLists root.
            if (this.CurrentRootNodeId == NodeId.ModelLists)
            {
                if (mouseClicked)
                {
                    if (this.currentNode.Id == (int)NodeId.NewModelList)
                    {
				        ModelListDialog newModelList = new ModelListDialog(this.db, ecatUserControl.ControlBackgroundColor,ecatUserControl.WindowBackgroundColor, ecatUserControl.UserId);
				        newModelList.StartPosition = FormStartPosition.CenterParent;
				        if (newModelList.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				        {
                            // On Mono, clearing the nodes selects each next node in turn; the
                            // action nodes among them must not open their dialogs.
                            mouseClicked = false;
                            this.nodeModelLists.Populate();
                            mouseClicked = true;
                            this.SelectNode(new NodePath(NodeId.ModelLists) + newModelList.ListName);
				        }
                        else
                        {
                            this.SelectNode(new NodePath(NodeId.ModelLists));
                        }
                    }
                    else if (this.currentNode.Id == (int)NodeId.CreateComponentPackage)
                    {
                        this.ecatUserControl.SetSaveFileDialogFilter(true);
                        ComponentPackageDialog componentPackageForm = new ComponentPackageDialog(this.db, ecatUserControl.ControlBackgroundColor, ecatUserControl.WindowBackgroundColor, this.ecatUserControl.UserId, this.ecatUserControl);
                        componentPackageForm.StartPosition = FormStartPosition.CenterParent;
                        componentPackageForm.ShowDialog();
                        this.SelectNode(new NodePath(NodeId.ModelLists));
                    }
                }
            }
            else if ((this.CurrentRootNodeId == NodeId.RemoteModels && this.CurrentNode != this.CurrentNode.RootNode) ||
                     (this.CurrentRootNodeId == NodeId.WebSites && this.CurrentNode != this.CurrentNode.RootNode))
            {
                // When the database reports no internet access, the flag is set back to true and
                // read again. Only if it still reads true afterwards are the remote and web roots
                // repopulated.
                if (!this.db.InternetAvailable)
                {
                    this.db.InternetAvailable = true;
                    if (this.db.InternetAvailable)
                    {
                        RefreshNode(this.nodeRemoteModels);
                        RefreshNode(this.nodeWebSites);
                    }
                }
             }
        }
        #endregion
    }
}
