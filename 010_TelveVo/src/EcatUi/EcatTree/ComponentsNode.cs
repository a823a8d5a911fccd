/*
 * Fills a components folder in the tree with up to two levels of folder nodes built from attribute
 * values. Populate reads the values of the tree's level-1 attribute for the component category and
 * the current user, and adds one folder node per returned row. When a level-2 attribute is
 * configured, it also queries the level-2 values for each level-1 value and nests them as
 * subfolders. A level whose attribute text matches the max-payload attribute name has its nodes
 * marked for numeric sorting.
 */
using System.Windows.Forms;
using System;
using TelveVo.ModelDb.TypeLib;
using System.Data.Common;
using System.Globalization;

namespace TelveVo.EcatUi.EcatTree
{
    class ComponentsNode : PopulableIdTreeNode
    {
        private EcatDbInterface db;
        private EcatUserControl ecatUc;
        /// <summary>
        /// Serializes Populate calls on this node, so two refreshes cannot interleave clearing and
        /// adding children.
        /// </summary>
        private object thisLock = new object();

        public ComponentsNode(string text, EcatTree ecatTree, EcatUserControl ecatUc, EcatDbInterface db)
            : base(text, ecatTree)
        {
            this.db = db;
            this.ecatUc = ecatUc;
        }

        public override void Populate()
        {
            lock (thisLock)
            {
                int level1AttributeId = this.ecatTree.ComponentLevel1AttributeId;
                int level2AttributeId = this.ecatTree.ComponentLevel2AttributeId;
                DbDataReader dr = null;
                dr = db.GetAttributeValuesWithContent(level1AttributeId, CategoryId.Component, this.ecatUc.UserId);
                // Both sides are lowercased with the invariant culture, so a text that differs
                // from the max-payload name only in letter case still counts; a null attribute
                // text means that level never sorts numerically.
                bool level1IsMaxPayload = (this.ecatTree.ComponentLevel1AttributeText != null &&
                    this.ecatTree.ComponentLevel1AttributeText.ToLower(CultureInfo.InvariantCulture).Equals(AttributeNames.Max_Payload.ToLower(CultureInfo.InvariantCulture)));
                bool level2IsMaxPayload = (this.ecatTree.ComponentLevel2AttributeText != null &&
                    this.ecatTree.ComponentLevel2AttributeText.ToLower(CultureInfo.InvariantCulture).Equals(AttributeNames.Max_Payload.ToLower(CultureInfo.InvariantCulture)));

                // When the query returns no reader, the existing children are left as they are and
                // no progress is reported.
                if (dr != null)
                {
                    ProgressContext pContext = new ProgressContext();
                    pContext.Set(0.5, "Populating components folder...");

                    BeginUpdate();
                    this.Nodes.Clear();

                    while (dr.Read())
                    {
                        string text = ecatUc.helpers.DefaultString(dr["name"], "");
                        IdTreeNode node = new IdTreeNode(text);
                        node.Value = text;
                        node.ImageIndex = (int)EcatTree.ShellImageId.ClosedFolder;
                        node.SelectedImageIndex = (int)EcatTree.ShellImageId.OpenFolder;
                        node.NumericSort = level1IsMaxPayload;
                        this.Nodes.Add(node);
                        // Both 0 and -1 are treated as no second level, so the level-1 folders
                        // then get no children.
                        if (level2AttributeId != 0 && level2AttributeId != -1)
                        {
                            // The level-1 value text is passed with both attribute ids, so each
                            // folder gets its own query result for its subfolders.
                            DbDataReader dr2 = db.GetAttributeValuesWithContent(level1AttributeId, level2AttributeId, 
                                text, CategoryId.Component, ecatUc.UserId);
                            while (dr2.Read())
                            {
                                string text2 = this.ecatUc.helpers.DefaultString(dr2["name"], "");
                                IdTreeNode node2 = new IdTreeNode(text2);
                                node2.Value = text2;
                                node2.ImageIndex = (int)EcatTree.ShellImageId.ClosedFolder;
                                node2.SelectedImageIndex = (int)EcatTree.ShellImageId.OpenFolder;
                                node2.NumericSort = level2IsMaxPayload;
                                node.Nodes.Add(node2);
                            }
                            dr2.Close();
                        }
                    }
                    // The outer reader is closed only after every nested reader has been read and
                    // closed; EndUpdate pairs with the BeginUpdate above.
                    dr.Close();
                    this.EndUpdate();
                    pContext.Finish();
                }
            }
        }
    }
}
