/*
 * Rebuilds the web sites node's children from the stored web sites, one sub-node per row carrying
 * its id, URL and registry flag. The icon depends on whether the database reports internet access
 * at the time of population.
 */
using System;
using TL = TelveVo.ModelDb.TypeLib;
using TelveVo.ModelDb.TypeLib;
using System.Data.Common;

namespace TelveVo.EcatUi.EcatTree
{
  class WebSitesNode : PopulableIdTreeNode 
  {
    private object thisLock = new object();
    private TL.EcatDbInterface db;

    public WebSitesNode(string text, EcatTree ecatTree, TL.EcatDbInterface db) : base(text, ecatTree)
    {
      this.db = db;
    }

    public override void Populate()
    {
      lock (thisLock)
      {
        DbDataReader reader =
          db.GetWebSites();
        // A null reader leaves the existing children in place.
        if (reader != null)
        {
          BeginUpdate();
          Nodes.Clear();
          while (reader.Read())
          {
            WebSitesSubNode webSitesSubNode =
              new WebSitesSubNode((string)reader["name"]);
            webSitesSubNode.AddId((int)reader["id"]);
            // A null fromRegistry column is treated as false.
            webSitesSubNode.FromRegistry =
              reader["fromRegistry"] != DBNull.Value ?
              (bool)reader["fromRegistry"] : false;
            webSitesSubNode.Value = (string)reader["url"];
            EcatTree.ShellImageId imageId;
            // Availability is checked during population, so icons do not change until Populate
            // runs again.
            if (db.InternetAvailable)
            {
              imageId = EcatTree.ShellImageId.WebList;
            }
            else
            {
              imageId = EcatTree.ShellImageId.Unavailable;
            }
            webSitesSubNode.ImageIndex = (int)imageId;
            webSitesSubNode.SelectedImageIndex = (int)imageId;
            Nodes.Add(webSitesSubNode);
          }
          reader.Close();
          EndUpdate();
        }
      }
    }
  }
}
