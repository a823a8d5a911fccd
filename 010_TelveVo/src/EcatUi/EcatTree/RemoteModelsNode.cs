/*
 * Fills its children with one node per row of the path list the database returns. Each child
 * carries the row's id, its name as text and its url as Value. The icon is the remote-folder image
 * while the database reports internet access, otherwise the unavailable image. A per-node lock
 * keeps two Populate calls on the same node from interleaving. When ListPaths returns null, the
 * existing children are left as they are.
 */
using System.Windows.Forms;
using System.Data;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi.EcatTree
{
    class RemoteModelsNode : PopulableIdTreeNode
    {
        private EcatDbInterface db;
        private object thisLock = new object();

        public RemoteModelsNode(string text, EcatTree ecatTree, EcatDbInterface db)
            : base(text, ecatTree)
        {
            this.db = db;
        }

        public override void Populate()
        {
            lock (this.thisLock)
            {
                DataTable t = db.ListPaths(false, true, false);
                if (t != null)
                {
                    this.BeginUpdate();
                    // Old children are dropped before the rows are read, so an empty table leaves
                    // the node with no children.
                    this.Nodes.Clear();
                    if (t.Rows.Count > 0)
                    {
                        foreach (DataRow r in t.Rows)
                        {
                            IdTreeNode n = new IdTreeNode((string)(r["name"]));
                            n.AddId((int)(r["id"]));
                            n.Value = (string)(r["url"]);
                            EcatTree.ShellImageId imageKey;
                            // Availability is read again for every row.
                            if (this.db.InternetAvailable)
                            {
                                imageKey = EcatTree.ShellImageId.RemoteFolder;
                            }
                            else
                            {
                                imageKey = EcatTree.ShellImageId.Unavailable;
                            }
                            n.ImageIndex = (int)imageKey;
                            n.SelectedImageIndex = (int)imageKey;
                            this.Nodes.Add(n);
                        }
                    }
                    this.EndUpdate();
                }
            }
        }
    }
}
