using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace TelveVo.EcatUi
{
    partial class EcatUserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EcatUserControl));
            this.tbxSearch = new System.Windows.Forms.TextBox();
            this.cmFilter = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.clearOnFolderChangeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.cmModels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewRevisionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFromModelListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteModelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modifyAttributesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.smallIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.largeIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.listToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFolderInExplorerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gbSearch = new System.Windows.Forms.GroupBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.pnSearchIcon = new System.Windows.Forms.Panel();
            this.cbxAll = new System.Windows.Forms.CheckBox();
            this.gbBrowse = new System.Windows.Forms.GroupBox();
            this.ecatTree = new TelveVo.EcatUi.EcatTree.EcatTree();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panelDropGroup = new System.Windows.Forms.Panel();
            this.labelGroup = new System.Windows.Forms.Label();
            this.panelDropView = new System.Windows.Forms.Panel();
            this.labelView = new System.Windows.Forms.Label();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.tbxLvModelsEdit = new System.Windows.Forms.TextBox();
            this.gbModels = new System.Windows.Forms.GroupBox();
            this.lvModels = new TelveVo.EcatUi.ModelListView();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panelViewModels = new System.Windows.Forms.Panel();
            this.panelViewModelsIcon = new System.Windows.Forms.Panel();
            this.pnProcessing = new System.Windows.Forms.Panel();
            this.imageListShell = new System.Windows.Forms.ImageList(this.components);
            this.gbWebBrowser = new System.Windows.Forms.GroupBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.cmViewModels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmViewTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmGroupComponents = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmFilter.SuspendLayout();
            this.cmModels.SuspendLayout();
            this.gbSearch.SuspendLayout();
            this.gbBrowse.SuspendLayout();
            this.panel2.SuspendLayout();
            this.gbModels.SuspendLayout();
            this.panel3.SuspendLayout();
            this.gbWebBrowser.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbxSearch
            // 
            this.tbxSearch.AccessibleDescription = null;
            this.tbxSearch.AccessibleName = null;
            resources.ApplyResources(this.tbxSearch, "tbxSearch");
            this.tbxSearch.BackgroundImage = null;
            this.tbxSearch.ContextMenuStrip = this.cmFilter;
            this.tbxSearch.Font = null;
            this.tbxSearch.Name = "tbxSearch";
            this.toolTip.SetToolTip(this.tbxSearch, resources.GetString("tbxSearch.ToolTip"));
            this.tbxSearch.TextChanged += new System.EventHandler(this.tbxSearch_TextChanged);
            this.tbxSearch.Click += new System.EventHandler(this.tbxSearch_Click);
            this.tbxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbxSearch_KeyDown);
            this.tbxSearch.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbxSearch_KeyUp);
            this.tbxSearch.Enter += new System.EventHandler(this.tbxSearch_Enter);
            // 
            // cmFilter
            // 
            this.cmFilter.AccessibleDescription = null;
            this.cmFilter.AccessibleName = null;
            resources.ApplyResources(this.cmFilter, "cmFilter");
            this.cmFilter.BackgroundImage = null;
            this.cmFilter.Font = null;
            this.cmFilter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearOnFolderChangeToolStripMenuItem});
            this.cmFilter.Name = "cmFilter";
            this.toolTip.SetToolTip(this.cmFilter, resources.GetString("cmFilter.ToolTip"));
            // 
            // clearOnFolderChangeToolStripMenuItem
            // 
            this.clearOnFolderChangeToolStripMenuItem.AccessibleDescription = null;
            this.clearOnFolderChangeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.clearOnFolderChangeToolStripMenuItem, "clearOnFolderChangeToolStripMenuItem");
            this.clearOnFolderChangeToolStripMenuItem.BackgroundImage = null;
            this.clearOnFolderChangeToolStripMenuItem.Checked = true;
            this.clearOnFolderChangeToolStripMenuItem.CheckOnClick = true;
            this.clearOnFolderChangeToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.clearOnFolderChangeToolStripMenuItem.Name = "clearOnFolderChangeToolStripMenuItem";
            this.clearOnFolderChangeToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // progressBar
            // 
            this.progressBar.AccessibleDescription = null;
            this.progressBar.AccessibleName = null;
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.BackgroundImage = null;
            this.progressBar.Font = null;
            this.progressBar.Name = "progressBar";
            this.toolTip.SetToolTip(this.progressBar, resources.GetString("progressBar.ToolTip"));
            // 
            // cmModels
            // 
            this.cmModels.AccessibleDescription = null;
            this.cmModels.AccessibleName = null;
            resources.ApplyResources(this.cmModels, "cmModels");
            this.cmModels.BackgroundImage = null;
            this.cmModels.Font = null;
            this.cmModels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.viewRevisionsToolStripMenuItem,
            this.removeFromModelListToolStripMenuItem,
            this.deleteModelToolStripMenuItem,
            this.modifyAttributesToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.openFolderInExplorerToolStripMenuItem});
            this.cmModels.Name = "cmModels";
            this.toolTip.SetToolTip(this.cmModels, resources.GetString("cmModels.ToolTip"));
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.AccessibleDescription = null;
            this.openToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.BackgroundImage = null;
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // viewRevisionsToolStripMenuItem
            // 
            this.viewRevisionsToolStripMenuItem.AccessibleDescription = null;
            this.viewRevisionsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.viewRevisionsToolStripMenuItem, "viewRevisionsToolStripMenuItem");
            this.viewRevisionsToolStripMenuItem.BackgroundImage = null;
            this.viewRevisionsToolStripMenuItem.Name = "viewRevisionsToolStripMenuItem";
            this.viewRevisionsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.viewRevisionsToolStripMenuItem.Click += new System.EventHandler(this.viewRevisionsToolStripMenuItem_Click);
            // 
            // removeFromModelListToolStripMenuItem
            // 
            this.removeFromModelListToolStripMenuItem.AccessibleDescription = null;
            this.removeFromModelListToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.removeFromModelListToolStripMenuItem, "removeFromModelListToolStripMenuItem");
            this.removeFromModelListToolStripMenuItem.BackgroundImage = null;
            this.removeFromModelListToolStripMenuItem.Name = "removeFromModelListToolStripMenuItem";
            this.removeFromModelListToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.removeFromModelListToolStripMenuItem.Click += new System.EventHandler(this.removeFromModelListToolStripMenuItem_Click);
            // 
            // deleteModelToolStripMenuItem
            // 
            this.deleteModelToolStripMenuItem.AccessibleDescription = null;
            this.deleteModelToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.deleteModelToolStripMenuItem, "deleteModelToolStripMenuItem");
            this.deleteModelToolStripMenuItem.BackgroundImage = null;
            this.deleteModelToolStripMenuItem.Name = "deleteModelToolStripMenuItem";
            this.deleteModelToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.deleteModelToolStripMenuItem.Click += new System.EventHandler(this.deleteModelToolStripMenuItem_Click);
            // 
            // modifyAttributesToolStripMenuItem
            // 
            this.modifyAttributesToolStripMenuItem.AccessibleDescription = null;
            this.modifyAttributesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.modifyAttributesToolStripMenuItem, "modifyAttributesToolStripMenuItem");
            this.modifyAttributesToolStripMenuItem.BackgroundImage = null;
            this.modifyAttributesToolStripMenuItem.Name = "modifyAttributesToolStripMenuItem";
            this.modifyAttributesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.modifyAttributesToolStripMenuItem.Click += new System.EventHandler(this.modifyAttributesToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.AccessibleDescription = null;
            this.viewToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            this.viewToolStripMenuItem.BackgroundImage = null;
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.smallIconsToolStripMenuItem,
            this.largeIconsToolStripMenuItem,
            this.listToolStripMenuItem,
            this.detailsToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // smallIconsToolStripMenuItem
            // 
            this.smallIconsToolStripMenuItem.AccessibleDescription = null;
            this.smallIconsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.smallIconsToolStripMenuItem, "smallIconsToolStripMenuItem");
            this.smallIconsToolStripMenuItem.BackgroundImage = null;
            this.smallIconsToolStripMenuItem.Name = "smallIconsToolStripMenuItem";
            this.smallIconsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.smallIconsToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItemSubItem_Click);
            // 
            // largeIconsToolStripMenuItem
            // 
            this.largeIconsToolStripMenuItem.AccessibleDescription = null;
            this.largeIconsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.largeIconsToolStripMenuItem, "largeIconsToolStripMenuItem");
            this.largeIconsToolStripMenuItem.BackgroundImage = null;
            this.largeIconsToolStripMenuItem.Name = "largeIconsToolStripMenuItem";
            this.largeIconsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.largeIconsToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItemSubItem_Click);
            // 
            // listToolStripMenuItem
            // 
            this.listToolStripMenuItem.AccessibleDescription = null;
            this.listToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.listToolStripMenuItem, "listToolStripMenuItem");
            this.listToolStripMenuItem.BackgroundImage = null;
            this.listToolStripMenuItem.Name = "listToolStripMenuItem";
            this.listToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.listToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItemSubItem_Click);
            // 
            // detailsToolStripMenuItem
            // 
            this.detailsToolStripMenuItem.AccessibleDescription = null;
            this.detailsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.detailsToolStripMenuItem, "detailsToolStripMenuItem");
            this.detailsToolStripMenuItem.BackgroundImage = null;
            this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
            this.detailsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.detailsToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItemSubItem_Click);
            // 
            // openFolderInExplorerToolStripMenuItem
            // 
            this.openFolderInExplorerToolStripMenuItem.AccessibleDescription = null;
            this.openFolderInExplorerToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.openFolderInExplorerToolStripMenuItem, "openFolderInExplorerToolStripMenuItem");
            this.openFolderInExplorerToolStripMenuItem.BackgroundImage = null;
            this.openFolderInExplorerToolStripMenuItem.Name = "openFolderInExplorerToolStripMenuItem";
            this.openFolderInExplorerToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.openFolderInExplorerToolStripMenuItem.Click += new System.EventHandler(this.openFolderInExplorerToolStripMenuItem_Click);
            // 
            // gbSearch
            // 
            this.gbSearch.AccessibleDescription = null;
            this.gbSearch.AccessibleName = null;
            resources.ApplyResources(this.gbSearch, "gbSearch");
            this.gbSearch.BackColor = System.Drawing.SystemColors.Control;
            this.gbSearch.BackgroundImage = null;
            this.gbSearch.Controls.Add(this.tbxSearch);
            this.gbSearch.Controls.Add(this.panel4);
            this.gbSearch.Controls.Add(this.pnSearchIcon);
            this.gbSearch.Controls.Add(this.cbxAll);
            this.gbSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbSearch.Font = null;
            this.gbSearch.Name = "gbSearch";
            this.gbSearch.TabStop = false;
            this.toolTip.SetToolTip(this.gbSearch, resources.GetString("gbSearch.ToolTip"));
            // 
            // panel4
            // 
            this.panel4.AccessibleDescription = null;
            this.panel4.AccessibleName = null;
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.BackgroundImage = null;
            this.panel4.Font = null;
            this.panel4.Name = "panel4";
            this.toolTip.SetToolTip(this.panel4, resources.GetString("panel4.ToolTip"));
            // 
            // pnSearchIcon
            // 
            this.pnSearchIcon.AccessibleDescription = null;
            this.pnSearchIcon.AccessibleName = null;
            resources.ApplyResources(this.pnSearchIcon, "pnSearchIcon");
            this.pnSearchIcon.Font = null;
            this.pnSearchIcon.Name = "pnSearchIcon";
            this.toolTip.SetToolTip(this.pnSearchIcon, resources.GetString("pnSearchIcon.ToolTip"));
            // 
            // cbxAll
            // 
            this.cbxAll.AccessibleDescription = null;
            this.cbxAll.AccessibleName = null;
            resources.ApplyResources(this.cbxAll, "cbxAll");
            this.cbxAll.BackgroundImage = null;
            this.cbxAll.Font = null;
            this.cbxAll.Name = "cbxAll";
            this.toolTip.SetToolTip(this.cbxAll, resources.GetString("cbxAll.ToolTip"));
            this.cbxAll.UseVisualStyleBackColor = true;
            this.cbxAll.CheckedChanged += new System.EventHandler(this.cbxAll_CheckedChanged);
            // 
            // gbBrowse
            // 
            this.gbBrowse.AccessibleDescription = null;
            this.gbBrowse.AccessibleName = null;
            resources.ApplyResources(this.gbBrowse, "gbBrowse");
            this.gbBrowse.BackgroundImage = null;
            this.gbBrowse.Controls.Add(this.ecatTree);
            this.gbBrowse.Controls.Add(this.panel2);
            this.gbBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbBrowse.Font = null;
            this.gbBrowse.Name = "gbBrowse";
            this.gbBrowse.TabStop = false;
            this.toolTip.SetToolTip(this.gbBrowse, resources.GetString("gbBrowse.ToolTip"));
            this.gbBrowse.Resize += new System.EventHandler(this.gbBrowse_Resize);
            // 
            // ecatTree
            // 
            this.ecatTree.AccessibleDescription = null;
            this.ecatTree.AccessibleName = null;
            resources.ApplyResources(this.ecatTree, "ecatTree");
            this.ecatTree.BackColor = System.Drawing.SystemColors.Window;
            this.ecatTree.BackgroundImage = null;
            this.ecatTree.ContextAccessedNode = null;
            this.ecatTree.Font = null;
            this.ecatTree.LayoutLevel1AttributeId = 0;
            this.ecatTree.LayoutLevel1ValueId = -1;
            this.ecatTree.Name = "ecatTree";
            this.toolTip.SetToolTip(this.ecatTree, resources.GetString("ecatTree.ToolTip"));
            this.ecatTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ecatTree_AfterSelect);
            // 
            // panel2
            // 
            this.panel2.AccessibleDescription = null;
            this.panel2.AccessibleName = null;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackgroundImage = null;
            this.panel2.Controls.Add(this.panelDropGroup);
            this.panel2.Controls.Add(this.labelGroup);
            this.panel2.Controls.Add(this.panelDropView);
            this.panel2.Controls.Add(this.labelView);
            this.panel2.Font = null;
            this.panel2.Name = "panel2";
            this.toolTip.SetToolTip(this.panel2, resources.GetString("panel2.ToolTip"));
            // 
            // panelDropGroup
            // 
            this.panelDropGroup.AccessibleDescription = null;
            this.panelDropGroup.AccessibleName = null;
            resources.ApplyResources(this.panelDropGroup, "panelDropGroup");
            this.panelDropGroup.Font = null;
            this.panelDropGroup.Name = "panelDropGroup";
            this.toolTip.SetToolTip(this.panelDropGroup, resources.GetString("panelDropGroup.ToolTip"));
            this.panelDropGroup.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelDropGroup_MouseClick);
            // 
            // labelGroup
            // 
            this.labelGroup.AccessibleDescription = null;
            this.labelGroup.AccessibleName = null;
            resources.ApplyResources(this.labelGroup, "labelGroup");
            this.labelGroup.Font = null;
            this.labelGroup.Name = "labelGroup";
            this.toolTip.SetToolTip(this.labelGroup, resources.GetString("labelGroup.ToolTip"));
            this.labelGroup.Click += new System.EventHandler(this.labelGroup_Click);
            // 
            // panelDropView
            // 
            this.panelDropView.AccessibleDescription = null;
            this.panelDropView.AccessibleName = null;
            resources.ApplyResources(this.panelDropView, "panelDropView");
            this.panelDropView.Font = null;
            this.panelDropView.Name = "panelDropView";
            this.toolTip.SetToolTip(this.panelDropView, resources.GetString("panelDropView.ToolTip"));
            this.panelDropView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelDropView_MouseClick);
            // 
            // labelView
            // 
            this.labelView.AccessibleDescription = null;
            this.labelView.AccessibleName = null;
            resources.ApplyResources(this.labelView, "labelView");
            this.labelView.Font = null;
            this.labelView.Name = "labelView";
            this.toolTip.SetToolTip(this.labelView, resources.GetString("labelView.ToolTip"));
            this.labelView.Click += new System.EventHandler(this.labelView_Click);
            // 
            // splitter1
            // 
            this.splitter1.AccessibleDescription = null;
            this.splitter1.AccessibleName = null;
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.BackColor = System.Drawing.SystemColors.Control;
            this.splitter1.BackgroundImage = null;
            this.splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.splitter1.Font = null;
            this.splitter1.MinimumSize = new System.Drawing.Size(0, 4);
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            this.toolTip.SetToolTip(this.splitter1, resources.GetString("splitter1.ToolTip"));
            // 
            // splitter2
            // 
            this.splitter2.AccessibleDescription = null;
            this.splitter2.AccessibleName = null;
            resources.ApplyResources(this.splitter2, "splitter2");
            this.splitter2.BackgroundImage = null;
            this.splitter2.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.splitter2.Font = null;
            this.splitter2.MinimumSize = new System.Drawing.Size(0, 4);
            this.splitter2.Name = "splitter2";
            this.splitter2.TabStop = false;
            this.toolTip.SetToolTip(this.splitter2, resources.GetString("splitter2.ToolTip"));
            // 
            // groupBox3
            // 
            this.groupBox3.AccessibleDescription = null;
            this.groupBox3.AccessibleName = null;
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.BackgroundImage = null;
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox3.Font = null;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            this.toolTip.SetToolTip(this.groupBox3, resources.GetString("groupBox3.ToolTip"));
            // 
            // webBrowser
            // 
            this.webBrowser.AccessibleDescription = null;
            this.webBrowser.AccessibleName = null;
            resources.ApplyResources(this.webBrowser, "webBrowser");
            this.webBrowser.MinimumSize = new System.Drawing.Size(15, 16);
            this.webBrowser.Name = "webBrowser";
            this.toolTip.SetToolTip(this.webBrowser, resources.GetString("webBrowser.ToolTip"));
            this.webBrowser.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.webBrowser_PreviewKeyDown);
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            // 
            // tbxLvModelsEdit
            // 
            this.tbxLvModelsEdit.AccessibleDescription = null;
            this.tbxLvModelsEdit.AccessibleName = null;
            resources.ApplyResources(this.tbxLvModelsEdit, "tbxLvModelsEdit");
            this.tbxLvModelsEdit.BackgroundImage = null;
            this.tbxLvModelsEdit.Font = null;
            this.tbxLvModelsEdit.Name = "tbxLvModelsEdit";
            this.toolTip.SetToolTip(this.tbxLvModelsEdit, resources.GetString("tbxLvModelsEdit.ToolTip"));
            // 
            // gbModels
            // 
            this.gbModels.AccessibleDescription = null;
            this.gbModels.AccessibleName = null;
            resources.ApplyResources(this.gbModels, "gbModels");
            this.gbModels.BackgroundImage = null;
            this.gbModels.Controls.Add(this.lvModels);
            this.gbModels.Controls.Add(this.panel3);
            this.gbModels.Controls.Add(this.tbxLvModelsEdit);
            this.gbModels.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbModels.Font = null;
            this.gbModels.Name = "gbModels";
            this.gbModels.TabStop = false;
            this.toolTip.SetToolTip(this.gbModels, resources.GetString("gbModels.ToolTip"));
            // 
            // lvModels
            // 
            this.lvModels.AccessibleDescription = null;
            this.lvModels.AccessibleName = null;
            resources.ApplyResources(this.lvModels, "lvModels");
            this.lvModels.AllowColumnReorder = true;
            this.lvModels.BackgroundImage = null;
            this.lvModels.ColumnDisplayIndices = ((System.Collections.Generic.List<int>)(resources.GetObject("lvModels.ColumnDisplayIndices")));
            this.lvModels.DoubleClickActivation = false;
            this.lvModels.Font = null;
            this.lvModels.FullRowSelect = true;
            this.lvModels.Name = "lvModels";
            this.lvModels.NeedSearch = false;
            this.toolTip.SetToolTip(this.lvModels, resources.GetString("lvModels.ToolTip"));
            this.lvModels.UseCompatibleStateImageBehavior = false;
            this.lvModels.View = System.Windows.Forms.View.Details;
            // 
            // panel3
            // 
            this.panel3.AccessibleDescription = null;
            this.panel3.AccessibleName = null;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackgroundImage = null;
            this.panel3.Controls.Add(this.panelViewModels);
            this.panel3.Controls.Add(this.panelViewModelsIcon);
            this.panel3.Controls.Add(this.pnProcessing);
            this.panel3.Font = null;
            this.panel3.Name = "panel3";
            this.toolTip.SetToolTip(this.panel3, resources.GetString("panel3.ToolTip"));
            // 
            // panelViewModels
            // 
            this.panelViewModels.AccessibleDescription = null;
            this.panelViewModels.AccessibleName = null;
            resources.ApplyResources(this.panelViewModels, "panelViewModels");
            this.panelViewModels.Font = null;
            this.panelViewModels.Name = "panelViewModels";
            this.toolTip.SetToolTip(this.panelViewModels, resources.GetString("panelViewModels.ToolTip"));
            this.panelViewModels.Click += new System.EventHandler(this.panelViewModels_Click);
            // 
            // panelViewModelsIcon
            // 
            this.panelViewModelsIcon.AccessibleDescription = null;
            this.panelViewModelsIcon.AccessibleName = null;
            resources.ApplyResources(this.panelViewModelsIcon, "panelViewModelsIcon");
            this.panelViewModelsIcon.Font = null;
            this.panelViewModelsIcon.Name = "panelViewModelsIcon";
            this.toolTip.SetToolTip(this.panelViewModelsIcon, resources.GetString("panelViewModelsIcon.ToolTip"));
            this.panelViewModelsIcon.Click += new System.EventHandler(this.panelViewModelsIcon_Click);
            // 
            // pnProcessing
            // 
            this.pnProcessing.AccessibleDescription = null;
            this.pnProcessing.AccessibleName = null;
            resources.ApplyResources(this.pnProcessing, "pnProcessing");
            this.pnProcessing.Font = null;
            this.pnProcessing.Name = "pnProcessing";
            this.toolTip.SetToolTip(this.pnProcessing, resources.GetString("pnProcessing.ToolTip"));
            this.pnProcessing.Paint += new System.Windows.Forms.PaintEventHandler(this.pnProcessing_Paint);
            // 
            // imageListShell
            // 
            this.imageListShell.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageListShell, "imageListShell");
            this.imageListShell.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // gbWebBrowser
            // 
            this.gbWebBrowser.AccessibleDescription = null;
            this.gbWebBrowser.AccessibleName = null;
            resources.ApplyResources(this.gbWebBrowser, "gbWebBrowser");
            this.gbWebBrowser.BackgroundImage = null;
            this.gbWebBrowser.Controls.Add(this.webBrowser);
            this.gbWebBrowser.Font = null;
            this.gbWebBrowser.Name = "gbWebBrowser";
            this.gbWebBrowser.TabStop = false;
            this.toolTip.SetToolTip(this.gbWebBrowser, resources.GetString("gbWebBrowser.ToolTip"));
            // 
            // cmViewModels
            // 
            this.cmViewModels.AccessibleDescription = null;
            this.cmViewModels.AccessibleName = null;
            resources.ApplyResources(this.cmViewModels, "cmViewModels");
            this.cmViewModels.BackgroundImage = null;
            this.cmViewModels.Font = null;
            this.cmViewModels.Name = "cmViewModels";
            this.toolTip.SetToolTip(this.cmViewModels, resources.GetString("cmViewModels.ToolTip"));
            this.cmViewModels.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmViewModels_ItemClicked);
            // 
            // cmViewTree
            // 
            this.cmViewTree.AccessibleDescription = null;
            this.cmViewTree.AccessibleName = null;
            resources.ApplyResources(this.cmViewTree, "cmViewTree");
            this.cmViewTree.BackgroundImage = null;
            this.cmViewTree.Font = null;
            this.cmViewTree.Name = "cmViewTreeCategories";
            this.toolTip.SetToolTip(this.cmViewTree, resources.GetString("cmViewTree.ToolTip"));
            this.cmViewTree.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmViewTree_ItemClicked);
            // 
            // cmGroupComponents
            // 
            this.cmGroupComponents.AccessibleDescription = null;
            this.cmGroupComponents.AccessibleName = null;
            resources.ApplyResources(this.cmGroupComponents, "cmGroupComponents");
            this.cmGroupComponents.BackgroundImage = null;
            this.cmGroupComponents.Font = null;
            this.cmGroupComponents.Name = "cmGroupComponents";
            this.toolTip.SetToolTip(this.cmGroupComponents, resources.GetString("cmGroupComponents.ToolTip"));
            this.cmGroupComponents.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmGroupComponents_ItemClicked);
            // 
            // EcatUserControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.gbWebBrowser);
            this.Controls.Add(this.gbModels);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.gbSearch);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.gbBrowse);
            this.Font = null;
            this.Name = "EcatUserControl";
            this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Load += new System.EventHandler(this.EcatUserControl_Load);
            this.Resize += new System.EventHandler(this.EcatUserControl_Resize);
            this.DragLeave += new System.EventHandler(this.EcatUserControl_DragLeave);
            this.cmFilter.ResumeLayout(false);
            this.cmModels.ResumeLayout(false);
            this.gbSearch.ResumeLayout(false);
            this.gbSearch.PerformLayout();
            this.gbBrowse.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.gbModels.ResumeLayout(false);
            this.gbModels.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.gbWebBrowser.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem modifyAttributesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem smallIconsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem largeIconsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem listToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem detailsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openFolderInExplorerToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip cmFilter;
        private System.Windows.Forms.ToolStripMenuItem clearOnFolderChangeToolStripMenuItem;
    }
}
