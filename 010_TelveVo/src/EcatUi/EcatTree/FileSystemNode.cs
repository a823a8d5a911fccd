/*
 * Rebuilds a tree node's children from the database's path list, one root node per row, and then
 * populates each child in turn. The static firstTime flag is shared by every instance. The first
 * population that finds children runs silently, and later ones show the Updating window while the
 * children load.
 */
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using System.Data;


namespace TelveVo.EcatUi.EcatTree
{
  class FileSystemNode : PopulableIdTreeNode
  {
    private object thisLock = new object();
    private EcatUserControl ecatUc;

    public static bool firstTime = true;

    public FileSystemNode(string text, EcatUserControl ecatUc)
      : base(text, ecatUc.EcatTree)
    {
      this.ecatUc = ecatUc;
    }

    public override void Populate()
    {
      lock (thisLock)
      {
        DataTable urls =
          ecatUc.Db.ListPaths(false, false, true);

        // With a null table, the existing children are kept but are still repopulated below.
        if (urls != null)
        {
          BeginUpdate();
          // Old children are disposed, not just removed, before the new ones are added.
          ClearAndDisposeChildNodes();
          string url;
          string name;
          FileSystemLevel1RootNode fileSystemLevelOneRootNode;
          foreach (DataRow row in urls.Rows)
          {
            url = (string)row["url"];
            name = (string)row["name"];
            fileSystemLevelOneRootNode = new FileSystemLevel1RootNode(
              name, ecatUc.helpers.UrlToPath(url), ecatTree);
            // The node is built from the path converted by UrlToPath, while Value and the tooltip
            // keep the original url.
            fileSystemLevelOneRootNode.Value = url;
            fileSystemLevelOneRootNode.AddId((int)row["id"]);
            fileSystemLevelOneRootNode.ToolTipText = url;
            fileSystemLevelOneRootNode.ImageIndex =
            (int)EcatTree.ShellImageId.FileSystemList;
            fileSystemLevelOneRootNode.SelectedImageIndex =
              (int)EcatTree.ShellImageId.FileSystemList2;
            Nodes.Add(fileSystemLevelOneRootNode);
          }
          EndUpdate();
        }
        if (Nodes.Count > 0)
        {
          Updating updating = new Updating();
          if (!firstTime)
          {
            updating.Show();
          }
          foreach (TreeNode node in Nodes)
          {
            FileSystemLevel1RootNode rootNode = node as FileSystemLevel1RootNode;
            rootNode.Populate();
          }
          if (!firstTime)
          {
            updating.Close();
          }
          else
          {
            // The flag is cleared only when there were children, so a first run that finds none
            // leaves it set.
            firstTime = false;
          }
          updating.Dispose();
        }
      }
    }
  }
}
