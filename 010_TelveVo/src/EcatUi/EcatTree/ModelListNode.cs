/*
 * Rebuilds the model list node's children from the current user's model lists. Each row is
 * classified by its defaultListId to choose a display name and to decide whether it is shown,
 * using the same rules as the package dialog's drop-down. Package lists are kept only when their
 * name suffix matches this process id. After the lists, two action entries are always appended,
 * one to add a model list and one to create a package. Each action entry gets its own fixed id and
 * an action icon.
 */
using System;
using System.Text;
using TelveVo.ModelDb.TypeLib;
using System.Reflection;
using System.Resources;
using System.Data.Common;
using System.Diagnostics;

namespace TelveVo.EcatUi.EcatTree
{
  class ModelListNode : PopulableIdTreeNode 
  {
    private EcatDbInterface db;
    private ResourceManager resourceManager;
    private object thisLock=new object();

    public ModelListNode(string text, EcatTree ecatTree, EcatDbInterface db)
      : base(text, ecatTree)
    {
      this.db = db;
      // Maps resource keys stored as names of built-in lists to localized display names.
      this.resourceManager = new DefaultingResourceManager(
            "TelveVo.EcatUi.DefaultModelListNames",
            Assembly.GetExecutingAssembly());
    }

    public override void Populate()
    {
      lock (thisLock)
      {
        DbDataReader reader = 
          db.GetModelLists(db.GetUserId());

        // Package lists carry the id of the process that made them as a name suffix. Comparing it
        // with this id hides packages made by other processes.
        int currentPid = Process.GetCurrentProcess().Id;

        ModelListSubNode modelListSubNode;
        if (reader != null)
        {
          BeginUpdate();
          // Children are removed with Clear, so existing sub-nodes are dropped without being
          // disposed.
          Nodes.Clear();
          while (reader.Read())
          {
            int id = (int)reader["id"];
            DefaultModelList defaultListId=DefaultModelList.NonDefault;
            bool UserOwned=true;
            string name;
            // With a null defaultListId, the row is a plain user list shown as stored. EcatPackage
            // names have the form key_pid: the key is localized, and the row is shown only when
            // pid equals the current process id. Other default kinds localize the whole stored
            // name. For example, with pid 1234, "Pkg_1234" is shown, while "Pkg_77" and "Pkg" are
            // hidden.
            if (reader["defaultListId"] != DBNull.Value)
            {
              defaultListId = 
                (DefaultModelList)(int)reader["defaultListId"];
              if (defaultListId == DefaultModelList.EcatPackage)
              {
                UserOwned = false;
                name = (string)reader["name"];
                string[] split = name.Split("_".ToCharArray());
                name = resourceManager.GetString(split[0]);
                if (split.Length > 1)
                {
                  int pid = -1;
                  try
                  {
                    // An unparsable suffix leaves pid at -1, so the list stays hidden.
                    pid = int.Parse(split[1]);
                  }
                  catch(Exception e)
                  {
                  }
                  if (pid == currentPid)
                  {
                    UserOwned = true;
                  }
                }

              }
              else
              {
                name = resourceManager.GetString((string)reader["name"]);
              }
            }
            else
            {
              defaultListId = DefaultModelList.NonDefault;
              name = (string)reader["name"];
            }

            if (UserOwned)
            {
              modelListSubNode = new ModelListSubNode(name);
              modelListSubNode.AddId(id);
              modelListSubNode.DefaultListId = defaultListId;
              modelListSubNode.SourcePath=
                ecatTree.helpers.NullOrString(reader["sourcePath"]);
              // Generic type lists get their own icon; every other shown list uses the ordinary
              // list icon.
              if (defaultListId == DefaultModelList.GenericTypeList)
              {
                modelListSubNode.ImageIndex = (int)EcatTree.ShellImageId.MyGenericVariantList;
                modelListSubNode.SelectedImageIndex = 
                  (int)EcatTree.ShellImageId.MyGenericVariantList;
              }
              else
              {
                modelListSubNode.ImageIndex = (int)EcatTree.ShellImageId.MyVariantList;
                modelListSubNode.SelectedImageIndex = 
                  (int)EcatTree.ShellImageId.MyVariantList;
              }
              Nodes.Add(modelListSubNode);
            }
          }
          reader.Close();
        }
        // These entries are added even when the reader was null, so the node always offers the two
        // actions. The ids NewModelListId and NewModelListId-1 tell the two apart.
        modelListSubNode = new ModelListSubNode(EcatUc.ActionAddModelList);
        modelListSubNode.AddId(EcatTree.NewModelListId);
        modelListSubNode.DefaultListId=(DefaultModelList)EcatTree.ModelListIdMax;
        modelListSubNode.ImageIndex = (int)EcatTree.ShellImageId.AddModelList;
        modelListSubNode.SelectedImageIndex = (int)EcatTree.ShellImageId.AddModelList;
        Nodes.Add(modelListSubNode);
        modelListSubNode= new ModelListSubNode(EcatUc.ActionCreatePackage);
        modelListSubNode.AddId(EcatTree.NewModelListId-1);
        modelListSubNode.DefaultListId=DefaultModelList.CreateComponentPackage;
        modelListSubNode.ImageIndex = (int)EcatTree.ShellImageId.CreatePackage;
        modelListSubNode.SelectedImageIndex = (int)EcatTree.ShellImageId.CreatePackage;
        Nodes.Add(modelListSubNode);
        EndUpdate();
      }
    }
  }
}
