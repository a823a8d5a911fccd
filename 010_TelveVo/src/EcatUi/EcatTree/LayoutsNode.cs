/*
 * Fills the layouts tree node with one folder child for each distinct layout attribute value that
 * the database returns for the current user. Populate holds a lock for the whole rebuild. It
 * clears and re-adds the children between BeginUpdate and EndUpdate, and it reports progress at
 * the halfway mark until Finish.
 */
using System.Data.Common;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi.EcatTree
{
        class LayoutsNode : PopulableIdTreeNode
    {
            private EcatDbInterface db;
            private EcatUserControl ecatUc;
            private object thisLock = new object();

            public LayoutsNode(string text, EcatTree ecatTree, EcatUserControl ecatUc, EcatDbInterface db)
                : base(text, ecatTree)
            {
                this.db = db;
                this.ecatUc = ecatUc;
            }

            public override void Populate()
            {
                // The lock stops two Populate calls on the same node from interleaving their Clear
                // and Add steps.
                lock (thisLock)
                {
                    //Populate the layouts node based on distinct values of level1 attribute
                    DbDataReader reader = null;
                    reader = db.GetAttributeValuesWithContent(ecatTree.LayoutLevel1AttributeId, CategoryId.Layout, ecatUc.UserId);
                    // A null reader leaves the existing children and the progress display
                    // untouched.
                    if (reader != null)
                    {
                        ProgressContext progressContext = new ProgressContext();
                        progressContext.Set(0.5, "Populating layouts...");
                        BeginUpdate();
                        this.Nodes.Clear();
                        while (reader.Read())
                        {
                            // The row's name becomes both the node's text and its Value. A DBNull
                            // here would fail the string cast.
                            string attributeValue = (string)reader["name"];
                            IdTreeNode node = new IdTreeNode(attributeValue);
                            node.Value = attributeValue;
                            node.ImageIndex = (int)EcatTree.ShellImageId.ClosedFolder;
                            node.SelectedImageIndex = (int)EcatTree.ShellImageId.OpenFolder;
                            Nodes.Add(node);
                        }
                        reader.Close();
                        EndUpdate();
                        progressContext.Finish();
                    }
                }
            }
        }
    }
