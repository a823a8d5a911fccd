/*
 * Dialog that shows one model's details, the list of its revisions and the list of models it
 * depends on, all read from the model database. Setting ModelId runs SetUp, which resets the
 * warning flags, fills the header labels and then the revision and dependency lists, and resizes
 * the two list group boxes. It then shows a warning panel for each condition found: a newer
 * revision, another model with the same revision, or a dependency without a URL. Each database
 * read takes a lock on the database interface and is skipped when the database is not initialized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using TelveVo.EcatUi.ListViewEx;
using TelveVo.EcatUi;

namespace TelveVo.EcatUi
{
    public class RevisionViewerDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private ListViewEx.ListViewEx lvRevisions;
        private ColumnHeader chRevision;
        private ColumnHeader chUrl;
        private Label lblModelName;
        private Label lblVcid;
        private Label lblModelNameText;
        private Label lblModelVcidText;
        private GroupBox gbRevisions;
        private GroupBox gbDependencies;
        private Panel pnInfo;
        private Splitter splitter2;
        private ListViewEx.ListViewEx lvDependencies;
        private ColumnHeader chVcid;
        private ColumnHeader chName;
        private ColumnHeader chUrl2;
        private ColumnHeader chPathName;
        private Panel panel2;
        private Panel panel1;
        private Label lblRevision;
        private Label lblRevisionText;
        private EcatDbInterface db;
        private int modelId = 0;
        private string modelName;
        private string modelVcid;
        /// <summary>
        /// These three flags are set only by the populate methods during SetUp, and they decide
        /// whether the matching warning panels are visible.
        /// </summary>
        private bool duplicateRevisions = false;
        private bool missingDependencies = false;
        private bool newerRevision = false;
        /// <summary>
        /// Revision of the shown model: PopulateLabels reads it, and PopulateRevisionList compares
        /// every row against it. It stays 0 when the model row is missing.
        /// </summary>
        private int currentRevision = 0;
        private Panel pnNewer;
        private Label lblNewer;
        private Panel pnDuplicates;
        private Label lblDuplicates;
        private Panel pnMissing;
        private Label lblMissingDependencies;

        /// <summary>
        /// Background for rows that have a duplicate revision number or a missing dependency URL;
        /// it is static, so every dialog shares it.
        /// </summary>
        private static Color errorColor = Color.LightSalmon;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RevisionViewerDialog));
            this.lblModelName = new System.Windows.Forms.Label();
            this.lblVcid = new System.Windows.Forms.Label();
            this.lblModelNameText = new System.Windows.Forms.Label();
            this.lblModelVcidText = new System.Windows.Forms.Label();
            this.gbRevisions = new System.Windows.Forms.GroupBox();
            this.lvRevisions = new TelveVo.EcatUi.ListViewEx.ListViewEx();
            this.chRevision = new System.Windows.Forms.ColumnHeader();
            this.chPathName = new System.Windows.Forms.ColumnHeader();
            this.chUrl = new System.Windows.Forms.ColumnHeader();
            this.gbDependencies = new System.Windows.Forms.GroupBox();
            this.lvDependencies = new TelveVo.EcatUi.ListViewEx.ListViewEx();
            this.chVcid = new System.Windows.Forms.ColumnHeader();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chUrl2 = new System.Windows.Forms.ColumnHeader();
            this.pnInfo = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblRevision = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblRevisionText = new System.Windows.Forms.Label();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.pnNewer = new System.Windows.Forms.Panel();
            this.lblNewer = new System.Windows.Forms.Label();
            this.pnDuplicates = new System.Windows.Forms.Panel();
            this.lblDuplicates = new System.Windows.Forms.Label();
            this.pnMissing = new System.Windows.Forms.Panel();
            this.lblMissingDependencies = new System.Windows.Forms.Label();
            this.gbRevisions.SuspendLayout();
            this.gbDependencies.SuspendLayout();
            this.pnInfo.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnNewer.SuspendLayout();
            this.pnDuplicates.SuspendLayout();
            this.pnMissing.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblModelName
            // 
            resources.ApplyResources(this.lblModelName, "lblModelName");
            this.lblModelName.Name = "lblModelName";
            // 
            // lblVcid
            // 
            resources.ApplyResources(this.lblVcid, "lblVcid");
            this.lblVcid.Name = "lblVcid";
            this.lblVcid.Click += new System.EventHandler(this.lblVcid_Click);
            // 
            // lblModelNameText
            // 
            resources.ApplyResources(this.lblModelNameText, "lblModelNameText");
            this.lblModelNameText.Name = "lblModelNameText";
            // 
            // lblModelVcidText
            // 
            resources.ApplyResources(this.lblModelVcidText, "lblModelVcidText");
            this.lblModelVcidText.Name = "lblModelVcidText";
            this.lblModelVcidText.Click += new System.EventHandler(this.label2_Click);
            // 
            // gbRevisions
            // 
            resources.ApplyResources(this.gbRevisions, "gbRevisions");
            this.gbRevisions.Controls.Add(this.lvRevisions);
            this.gbRevisions.Name = "gbRevisions";
            this.gbRevisions.TabStop = false;
            // 
            // lvRevisions
            // 
            resources.ApplyResources(this.lvRevisions, "lvRevisions");
            this.lvRevisions.AllowColumnReorder = true;
            this.lvRevisions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chRevision,
            this.chPathName,
            this.chUrl});
            this.lvRevisions.DoubleClickActivation = false;
            this.lvRevisions.FullRowSelect = true;
            this.lvRevisions.Name = "lvRevisions";
            this.lvRevisions.UseCompatibleStateImageBehavior = false;
            this.lvRevisions.View = System.Windows.Forms.View.Details;
            // 
            // chRevision
            // 
            resources.ApplyResources(this.chRevision, "chRevision");
            // 
            // chPathName
            // 
            resources.ApplyResources(this.chPathName, "chPathName");
            // 
            // chUrl
            // 
            resources.ApplyResources(this.chUrl, "chUrl");
            // 
            // gbDependencies
            // 
            resources.ApplyResources(this.gbDependencies, "gbDependencies");
            this.gbDependencies.Controls.Add(this.lvDependencies);
            this.gbDependencies.Name = "gbDependencies";
            this.gbDependencies.TabStop = false;
            // 
            // lvDependencies
            // 
            resources.ApplyResources(this.lvDependencies, "lvDependencies");
            this.lvDependencies.AllowColumnReorder = true;
            this.lvDependencies.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chVcid,
            this.chName,
            this.chUrl2});
            this.lvDependencies.DoubleClickActivation = false;
            this.lvDependencies.FullRowSelect = true;
            this.lvDependencies.Name = "lvDependencies";
            this.lvDependencies.UseCompatibleStateImageBehavior = false;
            this.lvDependencies.View = System.Windows.Forms.View.Details;
            // 
            // chVcid
            // 
            resources.ApplyResources(this.chVcid, "chVcid");
            // 
            // chName
            // 
            resources.ApplyResources(this.chName, "chName");
            // 
            // chUrl2
            // 
            resources.ApplyResources(this.chUrl2, "chUrl2");
            // 
            // pnInfo
            // 
            resources.ApplyResources(this.pnInfo, "pnInfo");
            this.pnInfo.Controls.Add(this.panel2);
            this.pnInfo.Controls.Add(this.panel1);
            this.pnInfo.Name = "pnInfo";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.lblRevision);
            this.panel2.Controls.Add(this.lblModelName);
            this.panel2.Controls.Add(this.lblVcid);
            this.panel2.Name = "panel2";
            // 
            // lblRevision
            // 
            resources.ApplyResources(this.lblRevision, "lblRevision");
            this.lblRevision.Name = "lblRevision";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.lblRevisionText);
            this.panel1.Controls.Add(this.lblModelNameText);
            this.panel1.Controls.Add(this.lblModelVcidText);
            this.panel1.Name = "panel1";
            // 
            // lblRevisionText
            // 
            resources.ApplyResources(this.lblRevisionText, "lblRevisionText");
            this.lblRevisionText.Name = "lblRevisionText";
            // 
            // splitter2
            // 
            resources.ApplyResources(this.splitter2, "splitter2");
            this.splitter2.Name = "splitter2";
            this.splitter2.TabStop = false;
            this.splitter2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter2_SplitterMoved);
            // 
            // pnNewer
            // 
            resources.ApplyResources(this.pnNewer, "pnNewer");
            this.pnNewer.Controls.Add(this.lblNewer);
            this.pnNewer.Name = "pnNewer";
            // 
            // lblNewer
            // 
            resources.ApplyResources(this.lblNewer, "lblNewer");
            this.lblNewer.ForeColor = System.Drawing.Color.Red;
            this.lblNewer.Name = "lblNewer";
            // 
            // pnDuplicates
            // 
            resources.ApplyResources(this.pnDuplicates, "pnDuplicates");
            this.pnDuplicates.Controls.Add(this.lblDuplicates);
            this.pnDuplicates.Name = "pnDuplicates";
            // 
            // lblDuplicates
            // 
            resources.ApplyResources(this.lblDuplicates, "lblDuplicates");
            this.lblDuplicates.ForeColor = System.Drawing.Color.Red;
            this.lblDuplicates.Name = "lblDuplicates";
            // 
            // pnMissing
            // 
            resources.ApplyResources(this.pnMissing, "pnMissing");
            this.pnMissing.Controls.Add(this.lblMissingDependencies);
            this.pnMissing.Name = "pnMissing";
            // 
            // lblMissingDependencies
            // 
            resources.ApplyResources(this.lblMissingDependencies, "lblMissingDependencies");
            this.lblMissingDependencies.ForeColor = System.Drawing.Color.Red;
            this.lblMissingDependencies.Name = "lblMissingDependencies";
            // 
            // RevisionViewerDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbRevisions);
            this.Controls.Add(this.pnMissing);
            this.Controls.Add(this.pnDuplicates);
            this.Controls.Add(this.pnNewer);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.gbDependencies);
            this.Controls.Add(this.pnInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "RevisionViewerDialog";
            this.Resize += new System.EventHandler(this.RevisionViewerDialog_Resize);
            this.gbRevisions.ResumeLayout(false);
            this.gbDependencies.ResumeLayout(false);
            this.pnInfo.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pnNewer.ResumeLayout(false);
            this.pnNewer.PerformLayout();
            this.pnDuplicates.ResumeLayout(false);
            this.pnDuplicates.PerformLayout();
            this.pnMissing.ResumeLayout(false);
            this.pnMissing.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        public int ModelId
        {
            get { return modelId; }
            set
            {
                // Every assignment reloads the whole dialog through SetUp, even when the same id
                // is assigned again.
                modelId = value;
                SetUp();
            }
        }

        public string ModelName
        {
            get { return modelName; }
            set
            {
                modelName = value;
                // Writes the label directly; a later SetUp replaces it with the name read from the
                // database.
                this.lblModelName.Text = modelName;
            }
        }

        public string ModelVcid
        {
            get { return modelVcid; }
            set
            {
                modelVcid = value;
                // Sets the raw value without the "VCID: " prefix that PopulateLabels adds, and a
                // later SetUp overwrites it.
                this.lblVcid.Text = modelVcid;
            }
        }

        public RevisionViewerDialog(EcatDbInterface db, Color backColor, Color windowColor)
        {
            this.db = db;
            this.BackColor = backColor;
            // BackColor is set before the designer code runs, while the list view colors must wait
            // until InitializeComponent has created the list views.
            InitializeComponent();
            lvDependencies.BackColor = windowColor;
            lvRevisions.BackColor = windowColor;
        }

        private void PopulateLabels()
        {
            DataTable dtModel = null;
            // Locks on the database interface so that this query cannot overlap other code that
            // locks the same instance.
            lock (db)
            {
                if (db.IsInitialized)
                {
                    dtModel = db.GetModel(modelId);
                }
            }
            if (dtModel != null && dtModel.Rows.Count > 0)
            {
                DataRow dr = dtModel.Rows[0];
                this.lblModelName.Text = (string)dr["name"];
                // A null VCID leaves the label empty instead of showing the prefix alone.
                if (dr["vcid"] == DBNull.Value)
                {
                    lblVcid.Text = "";
                }
                else
                {
                    lblVcid.Text = "VCID: " + (string)dr["vcid"];
                }
                currentRevision = (int)dr["revision"];
                lblRevision.Text = currentRevision.ToString();
            }
            else
            {
                // With no model row, currentRevision stays 0 and the revision label keeps its
                // previous text, so every revision above 0 later counts as newer.
                lblModelName.Text = EcatUc.LabelModelNotAvailable;
                lblVcid.Text = "";
            }
            lvRevisions.SizeBySettingColumnWidths();
        }

        private void PopulateRevisionList()
        {
            this.lvRevisions.BeginUpdate();
            this.lvRevisions.Items.Clear();
            DataTable dtRevisions = null;
            lock (db)
            {
                if (db.IsInitialized)
                {
                    dtRevisions = db.GetModelRevisions(modelId);
                }
            }
            Dictionary<int, ListViewItem> revisions = new Dictionary<int, ListViewItem>();
            if (dtRevisions != null)
            {
                foreach (DataRow dr in dtRevisions.Rows)
                {
                    int revision = (int)dr["revision"];
                    // Example: with current revision 3, rows with revisions 2, 3 and 4 set
                    // newerRevision because of the 4.
                    if (revision > currentRevision)
                    {
                        newerRevision = true;
                    }
                    // A row with the current revision number but a different id means another
                    // model shares that revision.
                    if (revision == currentRevision && (int)dr["id"] != modelId)
                    {
                        duplicateRevisions = true;
                    }
                    ListViewItem lvi = new ListViewItem();
                    lvi.Text = revision.ToString();
                    lvi.SubItems.Add((string)dr["rootpathname"]);
                    lvi.SubItems.Add((string)dr["url"]);
                    // The dictionary keeps the first item for each revision number; any later item
                    // with the same number is colored together with that first one. For rows 1, 2,
                    // 2, both rows of revision 2 are highlighted.
                    if (!revisions.ContainsKey(revision))
                    {
                        revisions[revision] = lvi;
                    }
                    else
                    {
                        lvi.BackColor = errorColor;
                        revisions[revision].BackColor = errorColor;
                    }
                    this.lvRevisions.Items.Add(lvi);
                }
            }
            lvRevisions.SizeBySettingColumnWidths();
            this.lvRevisions.EndUpdate();
        }

        private void SetUp()
        {
            duplicateRevisions = false;
            missingDependencies = false;
            newerRevision = false;
            currentRevision = 0;
            PopulateLabels();
            // PopulateLabels must run first, because this list compares its rows against the
            // currentRevision that PopulateLabels reads.
            PopulateRevisionList();
            PopulateDependencyList();
            ResizeComponents();
            // The panels are updated only after all three populate steps, since those steps set
            // the flags.
            pnDuplicates.Visible = duplicateRevisions;
            pnMissing.Visible = missingDependencies;
            pnNewer.Visible = newerRevision;
        }

        private void PopulateDependencyList()
        {
            this.lvDependencies.BeginUpdate();
            this.lvDependencies.Items.Clear();
            DataTable dtDependencies = null;
            lock (db)
            {
                if (db.IsInitialized)
                {
                    dtDependencies = db.GetModelDependencies(this.modelId);
                }
            }
            if (dtDependencies != null)
            {
                foreach (DataRow dr in dtDependencies.Rows)
                {
                    ListViewItem lvi = new ListViewItem();
                    lvi.Text = dr["requiredModelVcid"].ToString();
                    // The dependency's own name is used first, then the required model name, then
                    // an empty string.
                    string name = (dr["name"] == DBNull.Value) ? 
                        ((dr["requiredModelName"] == DBNull.Value) ? "" : (string)dr["requiredModelName"]) : (string)dr["name"];
                    lvi.SubItems.Add(name);
                    string url;
                    // A dependency with no URL is shown with the missing label, is highlighted,
                    // and turns on the missing-dependencies warning.
                    if (dr["url"] == DBNull.Value)
                    {
                        lvi.BackColor = errorColor;
                        url = EcatUc.LabelMissing;
                        missingDependencies = true;
                    }
                    else
                    {
                        url = (string)dr["url"];
                    }
                    lvi.SubItems.Add(url);
                    this.lvDependencies.Items.Add(lvi);
                }
            }
            lvDependencies.SizeBySettingColumnWidths();
            this.lvDependencies.EndUpdate();
        }

        private void RevisionViewerDialog_Resize(object sender, EventArgs e)
        {
            ResizeComponents();
        }

        private void ResizeComponents()
        {
            // The dependency group gets half of the height left below the info panel; with a
            // client height of 500 and a panel of 100 it becomes 200. Each list view then fills
            // its group, leaving a 10-pixel margin.
            this.gbDependencies.Height = (this.ClientSize.Height - pnInfo.Height) / 2;
            lvRevisions.Width = gbRevisions.Width - 10;
            lvRevisions.Height = gbRevisions.Height - lvRevisions.Top - 10;
            lvDependencies.Width = gbDependencies.Width - 10;
            lvDependencies.Height = gbDependencies.Height - lvDependencies.Top - 10;
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void lblVcid_Click(object sender, EventArgs e)
        {

        }

        private void splitter2_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            // Moving the splitter runs the same size calculation as a window resize.
            ResizeComponents();
        }
    }
}
