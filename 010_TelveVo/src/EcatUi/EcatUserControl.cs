/*
 * Implements a COM-visible Windows Forms browser control that combines a category tree, a
 * searchable model list and an embedded web browser, and passes user actions on to a host
 * listener. The host drives setup: it supplies Settings first, then sets
 * MainApplicationProductVersion, whose one allowed assignment runs Initialize. Initialize applies
 * colours, creates db from a type named in the registry, starts the remoting client, builds the
 * menus and restores the saved view state. Most tree, search and menu actions end by setting the
 * model list's NeedSearch flag or by switching between the list and the web browser. Watcher
 * progress arrives through IndicateWatcherWorking and is marshalled to the UI thread, where a lock
 * on pnProcessing coordinates the busy icon's animation and painting. When the handle is destroyed
 * the view state is saved, resources are released, and node and web site selections are written to
 * files that the Load handler reads back.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Microsoft.Win32;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using TelveVo.EcatUi.Events;
using System.Data.Common;
using TelveVo.ModelDb.TypeLib;
using TelveVo.EcatUi.EcatTree;
using System.Globalization;
using Web = System.Web;
using Drawing = System.Drawing;
using System.Resources;
using System.ComponentModel;

namespace TelveVo.EcatUi
{
	[ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("TelveVo.EcatUi.EcatUserControl3")]
    [Guid("E52D0314-FD7D-4f00-ACEC-1B0CFE344F9F")]
    [Description("TelveVo eCat Browser Control 2012")]
    public partial class EcatUserControl : System.Windows.Forms.UserControl, ProgressBarProvider, EcatUserControlInterface
    {
        /// <summary>
        /// Display names for the grouping attributes are looked up here by each attribute's uiname
        /// column when PopulateBrowseByDropDowns builds the grouping menus.
        /// </summary>
        private System.Resources.ResourceManager attributeNames = new DefaultingResourceManager("TelveVo.EcatUi.AttributeNames", System.Reflection.Assembly.GetExecutingAssembly());
        private System.Windows.Forms.TextBox tbxSearch;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.ContextMenuStrip cmModels;
        private System.Windows.Forms.GroupBox gbSearch;

        private System.Windows.Forms.CheckBox cbxAll;
        private TelveVo.ModelDb.TypeLib.EcatDbInterface db;
        private System.Windows.Forms.GroupBox gbBrowse;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox gbModels;
        private System.Windows.Forms.Timer processingOnRefreshSearchTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.ImageList imageListShell;
        private System.Windows.Forms.TextBox tbxLvModelsEdit;

        /// <summary>
        /// Replaced by the ProductKey setting in DoSkinning, and appended to navigated URLs as the
        /// pkey query parameter when SendProductKeyWhenNavigating is enabled.
        /// </summary>
        private string productKey = "unassigned";
        /// <summary>
        /// Name/value pairs supplied by the host through Settings. Only DoSkinning reads them,
        /// during Initialize, so values set after that have no effect on the colours or the product
        /// key.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.GroupBox gbWebBrowser;
        /// <summary>
        /// Assigned from db.HelperInterface in InitDb and null until then, which is why InitDb
        /// checks it before logging a CreateInstance failure.
        /// </summary>
        internal HelperInterface helpers;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private TelveVo.EcatUi.EcatTree.EcatTree ecatTree;
        private RevisionViewerDialog revisionViewerDialog;
        /// <summary>
        /// Lets other classes in the assembly reach the tree directly, for example to read
        /// ModelListId.
        /// </summary>
        internal TelveVo.EcatUi.EcatTree.EcatTree EcatTree { get { return ecatTree; } }
        ModelListView lvModels;
        private System.Windows.Forms.ToolStripMenuItem removeFromModelListToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStripMenuItem viewRevisionsToolStripMenuItem;
        private TelveVo.ModelDb.TypeLib.ProductVersion productVersion;
        /// <summary>
        /// Both colours are filled by DoSkinning and passed on to the revision and attribute
        /// dialogs so those dialogs use the same skin.
        /// </summary>
        internal System.Drawing.Color ControlBackgroundColor { get { return this.controlBackgroundColor; } set { controlBackgroundColor = value; } }
        internal System.Drawing.Color WindowBackgroundColor { get { return this.windowBackgroundColor; } set { windowBackgroundColor = value; } }
        internal TelveVo.ModelDb.TypeLib.EcatDbInterface Db { get { return db; } }

        /// <summary>
        /// Created in Initialize only when the database initialized. RescanFileSystem and
        /// SynchronizeRemoteDb call it directly, so they require Initialize to have succeeded
        /// first.
        /// </summary>
        private WatcherRemotingClient remotingClient = null;
        private System.Windows.Forms.Panel pnProcessing;
        /// <summary>
        /// The on image is animated through ImageAnimator while the watcher is busy. The off image
        /// is drawn as a still image when it is idle.
        /// </summary>
        private System.Drawing.Image imgProcessingOn;
        private System.Drawing.Image imgProcessingOff;
        /// <summary>
        /// Lets IndicateWatcherWorking pass its state argument to DoIndicateWatcherWorking through
        /// BeginInvoke.
        /// </summary>
        private delegate void WatcherWorkingDelegate(WatcherWorkingState state);
        private System.Windows.Forms.Panel pnSearchIcon;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label labelGroup;
        private System.Windows.Forms.Label labelView;
        private System.Windows.Forms.Panel panelDropView;
        private System.Windows.Forms.Panel panelDropGroup;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panelViewModels;
        private System.Windows.Forms.ContextMenuStrip cmViewModels;
        private System.Windows.Forms.Panel panelViewModelsIcon;
        private System.Windows.Forms.ContextMenuStrip cmViewTree;
        private System.Windows.Forms.ContextMenuStrip cmGroupComponents;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.ToolStripMenuItem deleteModelToolStripMenuItem;

        private System.Drawing.Color controlBackgroundColor;
        private System.Drawing.Color windowBackgroundColor;
        /// <summary>
        /// Read by UserId: while true the real user id is returned, otherwise 0.
        /// </summary>
        private bool showOnlyUsersModels = true;

        /// <summary>
        /// Builds the designer layout, then sets up what it does not cover: a 0..100 progress
        /// range, the busy-icon images, the navigation hook that can append the product key, and
        /// the Fill docking that puts the model list and the web browser in the same area.
        /// </summary>
        public EcatUserControl()
        {
            InitializeComponent();
            userId = 0;
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            progressBar.Step = 1;
            // This runs after SaveState and the disposals, because OnHandleDestroyed does its own
            // work before calling the base method that raises this event.
            this.HandleDestroyed += new System.EventHandler(EcatUserControl_HandleDestroyed);
            cbxAll.Checked = false;
            imgProcessingOn = Ecathelpers.LoadImage("Ecat_service_red.gif");
            imgProcessingOff = Ecathelpers.LoadImage("Ecat_service_green.png");
            pnProcessing.BackgroundImageLayout = ImageLayout.Center;
            pnProcessing.BackgroundImage = imgProcessingOff;
            // The status icon stays hidden until the first watcher state arrives;
            // DoIndicateWatcherWorking makes it visible.
            pnProcessing.Visible = false;
            processingOnRefreshSearchTimer.Tick += new System.EventHandler(ProcessingOnRefreshSearchTimerCallback);
            processingOnRefreshSearchTimer.Interval = 3000;
            webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            // Both group boxes fill the same space, and HideWebBrowser and ShowWebBrowser switch
            // their Visible flags so that only one of them appears.
            gbModels.Dock = DockStyle.Fill;
            gbWebBrowser.Dock = DockStyle.Fill;
            webBrowserVisible = false;
        }

        /// <summary>
        /// Chooses between the package (.vcp) and model (.vcm) filters. Each filter string is a
        /// list of description|pattern pairs with an all-files entry second; with vcp true it reads
        /// like "Packages (*.vcp)|*.vcp|All Files (*.*)|*.*".
        /// </summary>
        internal void SetSaveFileDialogFilter(bool vcp)
        {
            if (vcp)
            {
                saveFileDialog.Filter = EcatUc.FileTypePackages + " (*.vcp)|*.vcp|" + EcatUc.FileTypeAllFiles + " (*.*)|*.*";
            }
            else
            {
                saveFileDialog.Filter = EcatUc.FileTypeModels + " (*.vcm)|*.vcm|" + EcatUc.FileTypeAllFiles + " (*.*)|*.*";
            }
        }
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        internal System.Windows.Forms.SaveFileDialog SaveFileDialog { get { return this.saveFileDialog; } set { this.saveFileDialog = value; } }
        internal System.Windows.Forms.ToolTip ToolTip { get { return toolTip; } }
        /// <summary>
        /// Pass-throughs to the tree, the list and the search box, so other classes can read the
        /// current browse selection and search inputs from the control.
        /// </summary>
        internal int[] AttributeIds { get { return ecatTree.AttributeIds; } }
        internal string[] AttributeValues { get { return ecatTree.Values; } }

        internal string CurrentUrlPath { get { return ecatTree.CurrentUrlPath; } }
        internal int CurrentPathId { get { return ecatTree.CurrentPathId; } }
        internal bool IncludeComponents { get { return ecatTree.IncludeComponents; } }
        internal bool IncludeComponentPackages { get { return ecatTree.IncludeComponentPackages; } }
        internal bool IncludeLayouts { get { return ecatTree.IncludeLayouts; } }
        internal bool IncludeLocal { get { return ecatTree.IncludeLocal; } }
        internal bool IncludeRemote { get { return ecatTree.IncludeRemote; } }
        internal bool IncludeOtherFiles { get { return ecatTree.IncludeOtherFiles; } }
        internal int ModelListId { get { return ecatTree.ModelListId; } }
        internal TelveVo.ModelDb.TypeLib.DefaultModelList DefaultModelListId { get { return ecatTree.DefaultModelListId; } }
        internal bool NeedSearch { get { return lvModels.NeedSearch; } set { lvModels.NeedSearch = value; } }
        internal bool SearchAllChecked { get { return cbxAll.Checked; } }
        internal string SearchText { get { return tbxSearch.Text; } set { tbxSearch.Text = value; } }


        /// <summary>
        /// Assigning this property starts all database-dependent setup. The first assignment stores
        /// the version and runs Initialize, and any later assignment throws. Settings must
        /// therefore be supplied before this is set.
        /// </summary>
        public TelveVo.ModelDb.TypeLib.ProductVersion MainApplicationProductVersion
        {
            get
            {
                return productVersion;
            }
            set
            {
                if (!mainApplicationVersionSet)
                {
                    mainApplicationVersionSet = true;
                    productVersion = value;
                    Initialize();
                }
                else
                {
                    throw new Exception("Main application version has already been set. The property can be set only once.");
                }
            }
        }

        public void ClearSettings()
        {
            settings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Converts the dictionary to and from an n-by-2 array whose column 0 holds names and
        /// column 1 holds values.
        /// </summary>
        public string[,] Settings
        {
            get
            {
                // For example, two stored settings Color1="255" and ProductKey="K" yield a 2x2
                // array, with rows in the dictionary's enumeration order.
                string[,] setting = new string[settings.Count, 2];

                int i = 0;
                foreach (string name in settings.Keys)
                {
                    setting[i, 0] = name;
                    setting[i, 1] = settings[name];
                    i++;
                }
                return setting;
            }
            set
            {
                // Arrays whose second dimension is not 2 are ignored without error. A repeated
                // name overwrites, so the last row for that name wins. Entries not named in the
                // array are kept; only ClearSettings removes them.
                if (value.GetLength(1) == 2)
                {
                    for (int i = 0; i < value.GetLength(0); i++)
                    {
                        settings[value[i, 0]] = value[i, 1];
                    }
                }
            }
        }

        /// <summary>
        /// Reads the skin and navigation settings and applies the two colours to the tree, the
        /// list, the group boxes, the menus and the search box. The defaults are the system Control
        /// and Window colours.
        /// </summary>
        private void DoSkinning()
        {
            controlBackgroundColor = System.Drawing.SystemColors.Control;
            if (settings.ContainsKey("ProductKey"))
            {
                productKey = settings["ProductKey"];
            }
            if (settings.ContainsKey("SendProductKeyWhenNavigating"))
            {
                string sendProductKeyWhenNavigatingAsString = settings["SendProductKeyWhenNavigating"];
                // Only "true" in any letter case, or "1", enables sending the key. Any other value
                // leaves the flag as it was.
                if (sendProductKeyWhenNavigatingAsString.ToLower(CultureInfo.InvariantCulture).Equals("true") || sendProductKeyWhenNavigatingAsString.Equals("1"))
                {
                    sendProductKeyWhenNavigating = true;
                }
            }
            if (settings.ContainsKey("Color1"))
            {
                // Color1 is parsed as a Win32 COLORREF integer in 0x00BBGGRR order, so "255"
                // becomes red. A non-numeric value throws inside the try and leaves the system
                // default in place.
                int win32Color = -1;
                try
                {
                    win32Color = System.Int32.Parse(settings["Color1"]);
                    controlBackgroundColor = System.Drawing.ColorTranslator.FromWin32(win32Color);
                }
                catch (Exception)
                {
                }
            }

            // Color5 is parsed the same way. It colours the tree, the list, the search box and the
            // three drop-down menus.
            windowBackgroundColor = System.Drawing.SystemColors.Window;
            if (settings.ContainsKey("Color5"))
            {
                int win32Color = -1;
                try
                {
                    win32Color = System.Int32.Parse(settings["Color5"]);
                    windowBackgroundColor = System.Drawing.ColorTranslator.FromWin32(win32Color);
                }
                catch (Exception)
                {
                }
            }

            ecatTree.BackColor = this.windowBackgroundColor;
            lvModels.BackColor = this.windowBackgroundColor;
            this.BackColor = controlBackgroundColor;
            this.gbBrowse.BackColor = controlBackgroundColor;
            this.gbModels.BackColor = controlBackgroundColor;
            this.gbSearch.BackColor = controlBackgroundColor;
            cmGroupComponents.BackColor = this.windowBackgroundColor;
            cmViewModels.BackColor = this.windowBackgroundColor;
            cmViewTree.BackColor = this.windowBackgroundColor;
            this.tbxSearch.BackColor = this.windowBackgroundColor;
        }

        /// <summary>
        /// The order matters. DoSkinning needs the settings, SetStaticTextsAndImages creates the
        /// save dialog, and InitDb must run before anything uses db or helpers.
        /// </summary>
        private void Initialize()
        {
            DoSkinning();
            
            
            SetStaticTextsAndImages();

            InitDb();

            InitWatcher();

            // Everything below needs a working database. Without one, the tree, menus and saved
            // view state are not set up and only the progress provider is registered.
            if (db != null && db.IsInitialized)
            {
                revisionViewerDialog = new RevisionViewerDialog(db, controlBackgroundColor, windowBackgroundColor);

                // The remoting client is created before the user is initialized, and it receives
                // db through DbInit once the user id is known.
                remotingClient = new WatcherRemotingClient(this);
                remotingClient.Init();

                bool didActuallyAdd = db.InitializeUser();
                userId = db.GetUserId();
                helpers.LogError("Info: initializeUserDone: " + didActuallyAdd + " userid: " + userId, true);

                remotingClient.DbInit(db);
                
                // The tree and the grouping menus must exist before LoadState, which finds tree
                // nodes and checks items in the menus built here.
                ecatTree.Initialize(db, this, imageListShell);
                PopulateBrowseByDropDowns();
                lvModels.Init(this, db, cmModels, tbxLvModelsEdit);
                InitializeContextMenuViewModels();//view options for each ecat->viewTree menu option
                InitializeRootNodeCheckboxes();//root node view options
                // The state file lives in the per-user data folder that db reports; LoadState
                // reads it and SaveState writes it.
                viewStateFile = Path.Combine(db.UserAppDataFolder, "eCatViewState.dat");
                LoadState();

                // The path-configuration change is announced when InitializeUser returned true or
                // db flagged a change while it was initializing.
                bool raiseEvent = didActuallyAdd || db.PathConfigurationChangedWhileInitializing;
                if(raiseEvent) remotingClient.PathConfigurationChanged();

            }
            // This runs even when database setup failed, so progress reports still reach Set.
            ProgressContext.Provider = this;
        }

        
        /// <summary>
        /// Item Names are fixed English strings while Text is localized, so LoadState can find
        /// these items by name in any language.
        /// </summary>
        private void InitializeContextMenuViewModels()
        {
            ToolStripMenuItem smallIconsToolStripMenuItem = new ToolStripMenuItem();
            smallIconsToolStripMenuItem.Text = EcatUc.MenuItemSmallIcons;
            smallIconsToolStripMenuItem.Name = "Small Icons";
            this.cmViewModels.Items.Add(smallIconsToolStripMenuItem);

            ToolStripMenuItem largeIconsToolStripMenuItem = new ToolStripMenuItem();
            largeIconsToolStripMenuItem.Text = EcatUc.MenuItemLargeIcons;
            largeIconsToolStripMenuItem.Name = "Large Icons";
            this.cmViewModels.Items.Add(largeIconsToolStripMenuItem);

            ToolStripMenuItem listToolStripMenuItem = new ToolStripMenuItem();
            listToolStripMenuItem.Text = EcatUc.MenuItemList;
            listToolStripMenuItem.Name = "List";
            this.cmViewModels.Items.Add(listToolStripMenuItem);

            ToolStripMenuItem detailsToolStripMenuItem = new ToolStripMenuItem();
            detailsToolStripMenuItem.Text = EcatUc.MenuItemDetails;
            detailsToolStripMenuItem.Name = "Details";
            this.cmViewModels.Items.Add(detailsToolStripMenuItem);

        }
        /// <summary>
        /// The item's Name equals its visible text, which LoadState matches against the text of
        /// tree root nodes. The Tag keeps the NodeId that cmViewTree_ItemClicked passes to
        /// SetNodeVisible.
        /// </summary>
        private void AddToolStripMenuItem(ContextMenuStrip cm, string itemText, bool checkOnClick, EcatTree.EcatTree.NodeId tag)
        {
            ToolStripMenuItem ecatTreeToolStripMenuItem = new ToolStripMenuItem();
            ecatTreeToolStripMenuItem.Text = itemText;
            ecatTreeToolStripMenuItem.Name = itemText;
            ecatTreeToolStripMenuItem.CheckOnClick = checkOnClick;
            ecatTreeToolStripMenuItem.Tag = tag;
            cm.Items.Add(ecatTreeToolStripMenuItem);
        }
        private void InitializeRootNodeCheckboxes()
        {
            // Automatic checking stays off because cmViewTree_ItemClicked toggles Checked itself.
            // With CheckOnClick on, the item would be toggled a second time.
            bool checkOnClick = false;

            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootComponents, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.Components);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootLayouts, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.Layouts);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootPackages, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.ComponentPackages);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootOtherDocs, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.OtherDocuments);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootModelLists, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.ModelLists);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootLocal, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.FileSystem);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootRemote, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.RemoteModels);
            AddToolStripMenuItem(cmViewTree, EcatUc.LabelRootWeb, checkOnClick, TelveVo.EcatUi.EcatTree.EcatTree.NodeId.WebSites);
            
        }
        /// <summary>
        /// Index 0 of cmGroupComponents is the primary grouping and index 1 the secondary. Each
        /// gives its checked attribute id (-1 if none) and that item's text (null if none). With
        /// primary X (id 7) and the no-grouping entry checked in the secondary, the call becomes
        /// PopulateComponents(7, 0, "X", "--...--").
        /// </summary>
        private void PopulateComponentsNode()
        {
            int id_0 = GetMenuDropDownCheckedItemValue((ToolStripMenuItem)cmGroupComponents.Items[0]);
            int id_1 = GetMenuDropDownCheckedItemValue((ToolStripMenuItem)cmGroupComponents.Items[1]);
            string name_0 = GetMenuDropDownCheckedItemText((ToolStripMenuItem)cmGroupComponents.Items[0]);
            string name_1 = GetMenuDropDownCheckedItemText((ToolStripMenuItem)cmGroupComponents.Items[1]);
            ecatTree.PopulateComponents(id_0, id_1, name_0, name_1);
        }

        /// <summary>
        /// Marks the list for a new search and shows the searching header.
        /// </summary>
        private void btnSearch_Click(object sender, System.EventArgs e)
        {
            lvModels.NeedSearch = true;
            ShowStartSearching();
        }

        private void btnTestDatabase_Click(object sender, System.EventArgs e)
        {
            // Loads environment.env relative to the working directory. The null XmlResolver stops
            // the parser from fetching external DTDs or entities.
            XmlDocument environment = new XmlDocument();
            environment.XmlResolver = null;
            environment.Load("environment.env");
        }

        /// <summary>
        /// Updates the search header before asking for a new search. When the box is unchecked and
        /// no tree node is selected, the header keeps its previous text.
        /// </summary>
        private void cbxAll_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbxAll.Checked)
            {
                gbSearch.Text = EcatUc.HeaderSearchAll;
            }
            else
            {
                if (ecatTree.HasNodeSelected())
                {
                    gbSearch.Text = string.Format(EcatUc.HeaderFilterFolder, ecatTree.GetPathString());
                }
            }
            // Every change of the checkbox requests a new search, including the reset done in
            // ecatTree_AfterSelect.
            lvModels.NeedSearch = true;
            ShowStartSearching();
        }

        private void ddlBrowseBy1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            PopulateComponentsNode();
        }

        private void ddlBrowseBy2_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            PopulateComponentsNode();
        }

        /// <summary>
        /// Only the header changes here; the search itself follows from the NeedSearch flag that
        /// callers set.
        /// </summary>
        private void ShowStartSearching()
        {
            gbModels.Text = EcatUc.HeaderModelsSearching;
        }

        private void EcatUserControl_ControlRemoved(object sender, System.EventArgs e)
        {
        }

        private void EcatUserControl_DragLeave(object sender, System.EventArgs e)
        {
        }
        
        /// <summary>
        /// Writes two text files under the roaming application data folder. eCatPaths.vc holds the
        /// root node text and the selected node text, which is empty when the root itself is
        /// selected. eCatWebs.vc holds a name line and a URL line for each stored web site.
        /// EcatUserControl_Load reads both back. Nothing is written when no node is selected.
        /// </summary>
        private void EcatUserControl_HandleDestroyed(object sender, System.EventArgs e)
        {
            string pathsFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\eCatPaths.vc";
            string websFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\eCatWebs.vc";
            if (ecatTree.HasNodeSelected())
            {
                string rootNodeText = string.Format(EcatUc.HeaderFilterFolder, ecatTree.CurrentRootNode.Text);
                // When the formatted header is at least 15 characters long, its first 15
                // characters are removed; a shorter non-empty result falls back to the raw node
                // text. For a 20-character result, only the last 5 characters remain.
                if (rootNodeText.Length >= 15)
                {
                    rootNodeText = rootNodeText.Remove(0, 15);
                }//because of removing the ": " there is a need to test if node selected has more than ": "
                else if (rootNodeText.Length > 0)
                {
                    rootNodeText = ecatTree.CurrentRootNode.Text;
                }
                string selectedNodeText = string.Format(EcatUc.HeaderFilterFolder, ecatTree.CurrentNode.Text);
                if (selectedNodeText.Length >= 15)
                {
                    selectedNodeText = selectedNodeText.Remove(0, 15);
                }//because of removing the ": " there is a need to test if node selected has more than ": "
                else if (selectedNodeText.Length > 0)
                {
                    selectedNodeText = ecatTree.CurrentNode.Text;
                }
                // Equal texts mean the root itself was selected. The empty second line then tells
                // EcatUserControl_Load to select the root rather than a child.
                if(rootNodeText.CompareTo(selectedNodeText) == 0)
                {
                    selectedNodeText = "";
                }
                
                TextWriter tw = new StreamWriter(pathsFile);
                tw.WriteLine(rootNodeText);
                tw.WriteLine(selectedNodeText);                
                tw.Close();

                TextWriter tw2 = new StreamWriter(websFile);
                String tempValue;
                foreach (KeyValuePair<string, string> site in ecatTree.eCatWeb)
                {
                    tempValue = "";
                    // With no page loaded in the browser, the stored URL is written unchanged.
                    // Otherwise it goes through the same 15-character trimming as the node texts.
                    if (this.webBrowser.Url != null)
                    {
                        tempValue = string.Format(EcatUc.HeaderFilterFolder, site.Value);
                        if (tempValue.Length >= 15)
                        {
                            tempValue = tempValue.Remove(0, 15);
                        }//because of removing the ": " there is a need to test if node selected has more than ": "
                        else if (tempValue.Length > 0)
                        {
                            tempValue = site.Value;
                        }
                    }
                    else
                    {
                        tempValue = site.Value;
                    }
                    tw2.WriteLine(site.Key);
                    tw2.WriteLine(tempValue);
                }
                tw2.Close();
            }            
        }

        /// <summary>
        /// Listener exceptions are logged instead of propagated, so a failing host does not
        /// interrupt the caller.
        /// </summary>
        internal void OnSimulationModelLoad(SimulationModelLoadEventArgs e)
        {
            if (listener != null)
            {
                try
                {
                    listener.SimulationModelLoad(this, e);
                }
                catch (Exception exc)
                {
                    helpers.LogError("EcatUserControl.OnSimulationModelLoad", exc);
                }
            }
        }

        internal void OnInstallComponentPackage(InstallComponentPackageEventArgs e)
        {
            // Set to 0 first so the caller reads 0 when there is no listener or the call fails.
            // Only SEHException is caught; other exceptions reach the caller.
            e.NumberOfComponentInstalled = 0;
            if (listener != null)
            {
                try
                {
                    listener.InstallComponentPackage(this, ref e);
                }
                catch (System.Runtime.InteropServices.SEHException exc)
                {
                    helpers.LogError("EcatUserControl.OnInstallComponentPackage", exc);
                }
            }
        }
        /// <summary>
        /// Progress goes only to the host listener; the control's own progressBar is not touched
        /// here.
        /// </summary>
        internal void SetProgressBarInfo(double value, string message)
        {            
            if (listener != null)
            {
                try
                {
                    listener.SetProgressBar(this, new SetProgressBarEventArgs(value, message));
                }
                catch (System.Runtime.InteropServices.SEHException exc)
                {
                    helpers.LogError("EcatUserControl.SetProgressBarInfo", exc);
                }
            }			
        }

        /// <summary>
        /// Maps a 0..1 fraction onto the 0..100 bar, and resets the bar to 0 for any value above
        /// 1.0. For example, 0.5 gives (int)50.0 - 1 = 49. A new ToolTip shows the message over the
        /// bar.
        /// </summary>
        private void SetInternalProgressBar(object sender, SetProgressBarEventArgs args)
        {
            System.Windows.Forms.ToolTip progressToolTip = new System.Windows.Forms.ToolTip();
            progressToolTip.SetToolTip(progressBar, args.Message);
            if (args.Value > 1.0)
            {
                progressBar.Value = 0;
            }
            else
            {
                progressBar.Value = (int)(args.Value * 100.0) - 1;
            }
        }

        /// <summary>
        /// This is the provider method registered through ProgressContext.Provider in Initialize,
        /// and it simply forwards to the listener path.
        /// </summary>
        public void Set(double progress, string message)
        {
            SetProgressBarInfo(progress, message);
        }

        /// <summary>
        /// Reads two values from the machine registry key for the product's internal version.
        /// EcatPath is used later to resolve dependent assemblies, and DbAssembly has the form
        /// file|Type. For such a value the file is loaded and that type is returned. The result is
        /// null when there is no Type part, the value is empty or unreadable, or the load fails.
        /// </summary>
        private System.Type LoadDbAssembly()
        {
            AppDomain appDomain = AppDomain.CurrentDomain;
            // Subscribed here and removed in OnHandleDestroyed, so that dependencies of the loaded
            // assembly can be found in the EcatPath folder.
            appDomain.AssemblyResolve += new System.ResolveEventHandler(appDomain_AssemblyResolve);

            System.Type result = null;
            try
            {
                // Registry.GetValue returns null when the key is absent and the supplied default
                // when only the value is absent, so eCatPath can end up null or empty.
                eCatPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\TelveVo\\" + productVersion.InternalVersion, "EcatPath", "");
            }
            catch (Exception)
            {
                eCatPath = null;
            }

            string value;
            try
            {
                value = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\TelveVo\\" + productVersion.InternalVersion, "DbAssembly", "");
            }
            catch (Exception)
            {
                value = "";
            }
            if (value != null && value.Length > 0)
            {
                string typeName = null;
                string fileName = null;
                // Only the first two segments are used; anything after a second '|' is ignored.
                string[] split = value.Split("|".ToCharArray());
                fileName = split[0];
                if (split.Length > 1)
                {
                    typeName = split[1];
                }
                if (typeName != null)
                {
                    Assembly asm = null;
                    try
                    {
                        asm = Assembly.LoadFile(fileName);
                    }
                    catch (Exception)
                    {
                    }
                    if (asm != null)
                    {
                        result = asm.GetType(typeName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a requested assembly's display name into a file name in the EcatPath folder, so
        /// "Foo, Culture=neutral" becomes Foo.dll. Any failure, including a null eCatPath, returns
        /// null, which tells the runtime that this handler could not resolve the assembly.
        /// </summary>
        private Assembly appDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string assemblyName = args.Name.Split(",".ToCharArray())[0] + ".dll";
                string path = System.IO.Path.Combine(eCatPath, assemblyName);
                return Assembly.LoadFrom(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void InitWatcher()
        {
        }

        private void DeInitWatcher()
        {
        }

        /// <summary>
        /// Creates db from the registry-named type, gives it the product version, and takes helpers
        /// from it. Failures end in a message box. A missing type or a failed CreateInstance leaves
        /// db null and shows the first message; an instance that was created but did not initialize
        /// shows the second.
        /// </summary>
        private void InitDb()
        {
            System.Type t = LoadDbAssembly();
            db = null;
            if (t != null)
            {
                try
                {
                    db = (EcatDbInterface)System.Activator.CreateInstance(t);
                }
                catch (Exception exc)
                {
                    // On this failure helpers is still null, because it is only assigned from an
                    // instance that was created successfully.
                    if (helpers != null)
                    {
                        helpers.LogError("EcatUserControl.InitDb CreateInstance", exc);
                    }
                }
                if (db != null)
                {
                    lock (db)
                    {
                        db.ProductVersion = productVersion;
                        helpers = db.HelperInterface;
                    }
                }
            }
            if (db == null)
            {
                MessageBox.Show(EcatUc.ErrorCreatingDbInstance);
            }
            else if (!db.IsInitialized)
            {
                MessageBox.Show(EcatUc.ErrorInitingDbInstance);
                helpers.LogError("Database connection could not be initialized.");
            }
        }

        private void openToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            lvModels.OpenSelectedItems();
        }

        /// <summary>
        /// Both drop-down handlers pass the sibling items of their own menu to
        /// ClickGroupingMenuItem, so each menu acts like a radio group that can also be left empty.
        /// </summary>
        void primaryItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem newCheckedItem = e.ClickedItem as ToolStripMenuItem;
            ClickGroupingMenuItem(newCheckedItem, ((ToolStripMenuItem)cmGroupComponents.Items[0]).DropDownItems);
        }

        void secondaryItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem newCheckedItem = e.ClickedItem as ToolStripMenuItem;
            ClickGroupingMenuItem(newCheckedItem, ((ToolStripMenuItem)cmGroupComponents.Items[1]).DropDownItems);
        }

        /// <summary>
        /// Unchecks every other item, toggles the clicked one, then rebuilds the components node.
        /// Clicking the item that is already checked leaves nothing checked, and
        /// GetMenuDropDownCheckedItemValue then returns -1 for that menu.
        /// </summary>
        private void ClickGroupingMenuItem(ToolStripMenuItem clickedItem, ToolStripItemCollection otherItems)
        {
            foreach (ToolStripItem other in otherItems)
            {
                if (clickedItem != other)
                {
                    ((ToolStripMenuItem)other).Checked = false;
                }
            }
            if (clickedItem != null)
            {
                clickedItem.Checked = !clickedItem.Checked;
            }
            PopulateComponentsNode();
        }

        /// <summary>
        /// Rebuilds both grouping menus from scratch, so it can run again from AttributesChanged.
        /// The new items start unchecked.
        /// </summary>
        private void PopulateBrowseByDropDowns()
        {
            cmGroupComponents.Items.Clear();

            ToolStripMenuItem firstMenu = new ToolStripMenuItem();
            firstMenu.Name = EcatUc.MenuPrimaryGroup;
            firstMenu.Text = firstMenu.Name;
            firstMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(primaryItem_DropDownItemClicked);
            cmGroupComponents.Items.Add(firstMenu);

            ToolStripMenuItem secondMenu = new ToolStripMenuItem();
            secondMenu.Name = EcatUc.MenuSecondaryGroup;
            secondMenu.Text = secondMenu.Name;
            secondMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(secondaryItem_DropDownItemClicked);
            cmGroupComponents.Items.Add(secondMenu);

            // db supplies each attribute as an id and a uiname, and the uiname is translated
            // through attributeNames.
            List<DdlValueItem<int>> items = new List<DdlValueItem<int>>();
            DbDataReader reader;
            lock (db)
            {
                reader = db.GetAttributesReader(true, null, 0, true, false, false, false);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        int id = (int)reader["id"];
                        string uiName = (string)reader["uiname"];
                        DdlValueItem<int> item = new DdlValueItem<int>(attributeNames.GetString(uiName), id);
                        items.Add(item);
                    }
                    reader.Close();
                }
            }
            // Sorting uses DdlValueItem's own comparison. It happens before the menus are filled,
            // so both menus list the attributes in the same order.
            items.Sort();

            // Each menu gets its own item instance, because a ToolStripItem belongs to one
            // collection at a time; adding the same item to the second menu would remove it from
            // the first.
            foreach (DdlValueItem<int> item in items)
            {
                ToolStripValueMenuItem<int> item1 = new ToolStripValueMenuItem<int>(item.Text, item.Value);
                firstMenu.DropDownItems.Add(item1);
                ToolStripValueMenuItem<int> item2 = new ToolStripValueMenuItem<int>(item.Text, item.Value);
                secondMenu.DropDownItems.Add(item2);
            }

            // Only the secondary menu gets a leading no-grouping entry. Its value 0 is distinct
            // from the -1 returned when nothing is checked.
            ToolStripValueMenuItem<int> noneItem2 = new ToolStripValueMenuItem<int>("--" + EcatUc.LabelNoGrouping + "--", 0);
            secondMenu.DropDownItems.Insert(0, noneItem2);
        }

        private void tbxSearch_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Left and right arrows move the caret by hand, clamped to the text bounds.
        /// Arrows, Home, End, Shift, Ctrl and Alt do not start a new search; all other
        /// keys do.
        /// </summary>
        private void tbxSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left)
            {
                tbxSearch.SelectionStart = Math.Max(tbxSearch.SelectionStart - 1, 0);
            }
            if (e.KeyCode == Keys.Right)
            {
                tbxSearch.SelectionStart = Math.Min(tbxSearch.SelectionStart + 1, tbxSearch.Text.Length);
            }
            // Keys.Menu is the Alt key itself, and the e.Alt test also excludes any key pressed
            // together with Alt.
            if (e.KeyCode != Keys.ShiftKey && !e.Alt && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && e.KeyCode != Keys.End && e.KeyCode != Keys.Home
             && e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.Menu)
            {
                lvModels.NeedSearch = true;
                ShowStartSearching();
            }
        }

        private void tbxSearch_TextChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Selects all text when the click arrives while the box is not focused. tbxSearch_Enter
        /// selects all whenever focus enters the box.
        /// </summary>
        private void tbxSearch_Click(object sender, System.EventArgs e)
        {
            if (!tbxSearch.Focused)
            {
                tbxSearch.SelectAll();
            }
        }

        private void tbxSearch_Enter(object sender, System.EventArgs e)
        {
            tbxSearch.SelectAll();
        }

        /// <summary>
        /// verboseoff.txt is checked after verbose.txt, so when both files exist in the public data
        /// folder verbose logging ends up off. Any failure is logged.
        /// </summary>
        private void SetVerbose()
        {
            try
            {                
                string verbosePath = Path.Combine(db.PublicAllUsersDataFolder, "verbose.txt");
                if (System.IO.File.Exists(verbosePath))
                {
                    helpers.VerboseLogging = true;
                }
                string verboseOffPath = Path.Combine(db.PublicAllUsersDataFolder, "verboseoff.txt");
                if (System.IO.File.Exists(verboseOffPath))
                {
                    helpers.VerboseLogging = false;
                }
                helpers.LogError("Info: Setting verbose: " + helpers.VerboseLogging + " from paths " + verbosePath + ", " + verboseOffPath, true);
            }
            catch (Exception exc)
            {
                helpers.LogError(exc);
            }
        }

        private bool webBrowserVisible = false;

        private void HideWebBrowser()
        {
            gbWebBrowser.Visible = false;
            gbModels.Visible = true;
            gbSearch.Visible = true;
        }

        /// <summary>
        /// Hides the list and the search box, shows the browser, and makes the browser 30 pixels
        /// shorter than its group box.
        /// </summary>
        private void ShowWebBrowser()
        {
            gbModels.Visible = false;
            gbSearch.Visible = false;
            gbWebBrowser.Visible = true;
            webBrowser.Height = gbWebBrowser.Height - 30;
        }

        /// <summary>
        /// When the tree is in web view and db reports internet access, navigates to the current
        /// URL path, or to the page stored in eCatWeb under the selected node's text if there is
        /// one. The list and browser panels switch only when the web view state changes;
        /// webBrowserVisible tracks that state.
        /// </summary>
        private void ToggleWebBrowser()
        {
            bool isWebBrowser = ecatTree.WebBrowserView;
            if (isWebBrowser && db.InternetAvailable)
            {
                string urlPath = ecatTree.CurrentUrlPath;
                foreach (KeyValuePair<string, string> site in ecatTree.eCatWeb)
                { 
                    if(ecatTree.SelectedNode.Text.CompareTo(site.Key) == 0)
                    {
                        urlPath = site.Value;
                        break;
                    }
                }
                webBrowser.Navigate(urlPath);
            }

            if (webBrowserVisible == false && isWebBrowser != false)
            {
                ShowWebBrowser();
            }
            else if (webBrowserVisible == true && isWebBrowser == false)
            {
                HideWebBrowser();
            }
            webBrowserVisible = isWebBrowser;
        }

        /// <summary>
        /// Creates saveFileDialog, so SetSaveFileDialogFilter and the SaveFileDialog property
        /// depend on Initialize having run. The model filter is set as the default.
        /// </summary>
        private void SetStaticTextsAndImages()
        {
            this.panelViewModelsIcon.BackgroundImage = Ecathelpers.LoadImage("View_as.png");
            this.panelViewModels.BackgroundImage = Ecathelpers.LoadImage("droparrow.png");

            this.panelDropView.BackgroundImage = Ecathelpers.LoadImage("droparrow.png");
            this.panelDropGroup.BackgroundImage = Ecathelpers.LoadImage("droparrow.png");
            this.pnSearchIcon.BackgroundImage = Ecathelpers.LoadImage("search.png");

            // Tooltips stay visible for up to 30 seconds and appear after half a second.
            toolTip.AutoPopDelay = 30000;
            toolTip.InitialDelay = 500;
            toolTip.SetToolTip(pnProcessing, EcatUc.ToolTipFileDbUpToDate);
            toolTip.SetToolTip(this.tbxSearch, EcatUc.ToolTipFilterExample);
            saveFileDialog = new SaveFileDialog();
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.RestoreDirectory = true;
            SetSaveFileDialogFilter(false);
        }

        private bool sendProductKeyWhenNavigating = false;
        /// <summary>
        /// With key sending on, a URL without "pkey=" is cancelled and navigated again with the key
        /// appended, using '&amp;' if it already has a query and '?' otherwise. The new navigation
        /// passes this check because its URL now contains "pkey=". Separately, any URL whose path
        /// ends in .vcm or .vcp is cancelled and handed to the host as a model load.
        /// </summary>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (sendProductKeyWhenNavigating && !e.Url.ToString().Contains("pkey="))
            {
                string url = null;
                if (e.Url.ToString().Contains("?"))
                {
                    url = e.Url.ToString() + "&pkey=" + productKey;
                }
                else
                {
                    url = e.Url.ToString() + "?pkey=" + productKey;
                }
                // The return skips the model-file check for the cancelled URL; that check runs on
                // the new navigation instead.
                e.Cancel = true;
                webBrowser.Navigate(url);
                return;
            }
            // The query is cut off only when '?' comes after position 0, and the comparison is
            // done in lowercase, so a path ending in Model.VCM followed by ?x=1 still counts as a
            // model.
            string fileName = e.Url.ToString().Trim().ToLower(CultureInfo.InvariantCulture);
            if (fileName.IndexOf('?') > 0)
            {
                fileName = fileName.Substring(0, fileName.IndexOf('?'));
            }
            if (fileName.EndsWith(".vcm") ||
                fileName.EndsWith(".vcp"))
            {
                e.Cancel = true;
                if (e.Url != null)
                {
                    // The host receives the full original URL, including any query.
                    TelveVo.EcatUi.Events.SimulationModelLoadEventArgs args = new SimulationModelLoadEventArgs(e.Url.ToString());
                    OnSimulationModelLoad(args);
                }
            }
        }

        internal void CheckFileConsistency(string fileUrl, bool shouldExist)
        {
            if (fileUrl != null && fileUrl.StartsWith("file:///"))
            {
                string filePath = helpers.UrlToPath(fileUrl);
                if (filePath != null && System.IO.File.Exists(filePath) != shouldExist)
                {
                    RescanFileSystem();
                }
            }
        }

        private bool mainApplicationVersionSet = false;
        int userId;
        
        /// <summary>
        /// Returns 0 instead of the real id while showOnlyUsersModels is false. CreateModelList
        /// passes this value to AddNewModelList.
        /// </summary>
        internal int UserId { get { if (showOnlyUsersModels) return userId; return 0; } }
        private string viewStateFile;

        /// <summary>
        /// Resolves only the four listed type names and ignores the assembly name. Any other type
        /// in the file throws SerializationException, which LoadState catches and replaces with
        /// defaults.
        /// </summary>
        private sealed class ViewStateBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                foreach (System.Type allowed in new System.Type[] { typeof(EcatViewState), typeof(List<string>), typeof(List<int>), typeof(View) })
                {
                    if (allowed.FullName == typeName)
                    {
                        return allowed;
                    }
                }
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in view state: " + typeName);
            }
        }

        /// <summary>
        /// Method that loads the is passed the previously saved variables. Checks the checkboxes on the treeView menu, populates groupby drop downs, sets the selected view for
        /// the models listview, expands treeview if applicable, sets the selected treenode, and sets the filter.
        /// </summary>
        private void LoadState()
        {
            string primaryDefault = AttributeNames.Industry;
            string secDefault = "--" + EcatUc.LabelNoGrouping + "--";
            EcatViewState state = new EcatViewState();

            try
            {
                System.IO.Stream s = File.Open(viewStateFile, FileMode.Open);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Binder = new ViewStateBinder();
                state = (EcatViewState)bf.Deserialize(s);
                s.Close();
            }
            catch (Exception)
            {
                // If the file is absent or cannot be deserialized, defaults are used: large icons,
                // an empty filter, Industry as primary grouping, no secondary grouping, Components
                // selected, and five visible roots (Components, Layouts, ModelLists, FileSystem,
                // WebSites).
                state.ModelView = View.LargeIcon;
                state.OpenNodes = new System.Collections.Generic.List<string>();
                state.Filter = "";
                state.PrimaryGrouping = primaryDefault;
                state.SecondaryGrouping = secDefault;
                state.SelectedEcatTreeNode = "$"+TelveVo.EcatUi.EcatTree.EcatTree.NodeId.Components.ToString();
                state.VisibleRootNodes = new System.Collections.Generic.List<string>();
                state.VisibleRootNodes.Add("$" + TelveVo.EcatUi.EcatTree.EcatTree.NodeId.Components.ToString());
                state.VisibleRootNodes.Add("$" + TelveVo.EcatUi.EcatTree.EcatTree.NodeId.Layouts.ToString());
                state.VisibleRootNodes.Add("$" + TelveVo.EcatUi.EcatTree.EcatTree.NodeId.ModelLists.ToString());
                state.VisibleRootNodes.Add("$" + TelveVo.EcatUi.EcatTree.EcatTree.NodeId.FileSystem.ToString());
                state.VisibleRootNodes.Add("$" + TelveVo.EcatUi.EcatTree.EcatTree.NodeId.WebSites.ToString());
            }

            //load treeview checkboxes
            foreach (string rootNode in state.VisibleRootNodes)
            {
                // Only one-element paths name root nodes. A root becomes visible only if its text
                // matches the Name of a cmViewTree item, which AddToolStripMenuItem creates from
                // the same label. An element that is not a NodeId is skipped through the cast
                // exception.
                EcatTree.EcatTree.NodePath path = TelveVo.EcatUi.EcatTree.EcatTree.NodePath.Parse(rootNode);
                if (path.Length == 1)
                {
                    try
                    {
                        EcatTree.EcatTree.NodeId n = (EcatTree.EcatTree.NodeId)path[0];
                        TreeNode tn = ecatTree.FindNode(path);
                        if (tn != null)
                        {
                            string rootText = tn.Text;
                            if (cmViewTree.Items.ContainsKey(rootText))
                            {
                                ToolStripMenuItem checkBox = cmViewTree.Items[rootText] as ToolStripMenuItem;
                                if (checkBox != null)
                                {
                                    checkBox.Checked = true;
                                    ecatTree.SetNodeVisible(n, true);
                                }
                            }
                        }
                    }
                    catch (InvalidCastException) { }
                }
            }

            //load selected ecattree node
            if (state.SelectedEcatTreeNode != null && state.SelectedEcatTreeNode.Length > 0)
            {
                // A path that does not parse or resolve raises ArgumentException and is ignored,
                // which leaves no node selected by this step.
                try
                {
                    EcatTree.EcatTree.NodePath path = TelveVo.EcatUi.EcatTree.EcatTree.NodePath.Parse(state.SelectedEcatTreeNode);
                    ecatTree.SelectNode(path);
                }
                catch(ArgumentException) {}
            }
            else
            {
                ecatTree.SelectFirstRootNode();//load default selected node if none has been saved
            }

            //load ecatTree nodes that are open            
            if (state.OpenNodes != null)
            {
                // Saved open nodes are expanded in list order; paths that no longer resolve are
                // skipped.
                foreach (string node in state.OpenNodes)
                {
                    try
                    {
                        EcatTree.EcatTree.NodePath nodePath = TelveVo.EcatUi.EcatTree.EcatTree.NodePath.Parse(node);
                        ecatTree.ExpandNode(nodePath);
                    }
                    catch (ArgumentException) { }
                }
            }

            //load default drop down menu items for view by
            ToolStripMenuItem firstItem = cmGroupComponents.Items[0] as ToolStripMenuItem;
            // The saved grouping is looked up by key in the drop-down. If no item matches, for
            // example after the attribute was removed, the default is checked instead. If that is
            // absent too, nothing is checked.
            if (firstItem != null)
            {
                ToolStripMenuItem savedItem = firstItem.DropDownItems[state.PrimaryGrouping] as ToolStripMenuItem;
                if (savedItem != null)
                {
                    savedItem.Checked = true;
                }
                else
                {
                    ToolStripMenuItem defaultItem = firstItem.DropDownItems[primaryDefault] as ToolStripMenuItem;
                    if (defaultItem != null)
                    {
                        defaultItem.Checked = true;
                    }
                }
            }

            ToolStripMenuItem secondItem = cmGroupComponents.Items[1] as ToolStripMenuItem;
            if (secondItem != null)
            {
                ToolStripMenuItem savedItem = secondItem.DropDownItems[state.SecondaryGrouping] as ToolStripMenuItem;
                if (savedItem != null)
                {
                    savedItem.Checked = true;
                }
                else
                {
                    ToolStripMenuItem defaultItem = secondItem.DropDownItems[secDefault] as ToolStripMenuItem;
                    if (defaultItem != null)
                    {
                        defaultItem.Checked = true;
                    }
                }
            }

            //load the filter used            
            this.tbxSearch.Text = state.Filter; 

            //load checkbox of "apply filter on folder change"
            this.clearOnFolderChangeToolStripMenuItem.Checked = state.clearFilterOnFolderChange;

            //load the view for the models listview            
            lvModels.SetView(state.ModelView);

            // Marks the current view in the cmViewModels menu, by its fixed item names, and in the
            // view submenu of cmModels, by the designer names. Any lookup failure, such as an
            // absent submenu, is swallowed.
            try
            {
                ToolStripMenuItem item = cmModels.Items["viewToolStripMenuItem"] as ToolStripMenuItem;
                ToolStripItemCollection viewsToolStripMenu = (item != null) ? item.DropDownItems : null;
                switch (lvModels.View)
                {
                    case View.SmallIcon:
                        ((ToolStripMenuItem)cmViewModels.Items["Small Icons"]).Checked = true;
                        ((ToolStripMenuItem)viewsToolStripMenu["smallIconsToolStripMenuItem"]).Checked = true;
                        break;
                    case View.LargeIcon:
                        ((ToolStripMenuItem)cmViewModels.Items["Large Icons"]).Checked = true;
                        ((ToolStripMenuItem)viewsToolStripMenu["largeIconsToolStripMenuItem"]).Checked = true;
                        break;
                    case View.List:
                        ((ToolStripMenuItem)cmViewModels.Items["List"]).Checked = true;
                        ((ToolStripMenuItem)viewsToolStripMenu["listToolStripMenuItem"]).Checked = true;
                        break;
                    case View.Details:
                        ((ToolStripMenuItem)cmViewModels.Items["Details"]).Checked = true;
                        ((ToolStripMenuItem)viewsToolStripMenu["detailsToolStripMenuItem"]).Checked = true;
                        break;
                }
            }
            catch (Exception) { }

            // Runs after the grouping checks are restored, so the components node is built with
            // the saved groupings. Setting NeedSearch then triggers the first fill of the list.
            PopulateComponentsNode();
            lvModels.ColumnDisplayIndices = state.columnDisplayIndices;
            lvModels.NeedSearch = true;
        }

        /// <summary>
        /// Returns the Text of the first checked item, or null when none is checked. Every
        /// drop-down item must be a ToolStripMenuItem, or the cast throws.
        /// </summary>
        private string GetMenuDropDownCheckedItemText(ToolStripMenuItem ddlItem)
        {
            foreach (object o in ddlItem.DropDownItems)
            {
                if (((ToolStripMenuItem)o).Checked)
                {
                    return ((ToolStripMenuItem)o).Text;
                }
            }
            return null;
        }
        /// <summary>
        /// Items that are not value items are skipped. -1 means no value item is checked, which
        /// differs from the 0 of the no-grouping entry.
        /// </summary>
        private int GetMenuDropDownCheckedItemValue(ToolStripMenuItem ddlItem)
        {
            foreach (object o in ddlItem.DropDownItems)
            {
                //if o is a viewMenu
                ToolStripValueMenuItem<int> options = o as ToolStripValueMenuItem<int>;
                if (options != null)
                {
                    if (options.Checked)
                    {
                        //if this menu item is checked, return value
                        return options.Value;
                    }
                }
            }
            //if none of the items in the menu are checked, return -1
            return -1;
        }
        /// <summary>
        /// Captures the filter, groupings, list view mode, visible and expanded tree nodes,
        /// selected node, column order and the clear-filter option, then writes them with
        /// BinaryFormatter to viewStateFile.
        /// </summary>
        private void SaveState()
        {
            EcatViewState ts = new EcatViewState();
            ts.Filter = tbxSearch.Text;
            try
            {
                // Items[0] or Items[1] is absent when PopulateBrowseByDropDowns never ran, for
                // example because the database did not initialize. Both groupings then keep their
                // default values.
                ts.PrimaryGrouping = GetMenuDropDownCheckedItemText((ToolStripMenuItem)cmGroupComponents.Items[0]);
                ts.SecondaryGrouping = GetMenuDropDownCheckedItemText((ToolStripMenuItem)cmGroupComponents.Items[1]);
            }
            catch (ArgumentOutOfRangeException) { }
            ts.ModelView = lvModels.View;
            System.Collections.Generic.List<string> rootNodes = new System.Collections.Generic.List<string>();
            foreach (EcatTree.IdTreeNode root in ecatTree.VisibleRootNodes)
            {
                rootNodes.Add(root.GetNamePath().ToString());
            }
            ts.VisibleRootNodes = rootNodes;
            ts.OpenNodes = ecatTree.GetOpenNodes();
            EcatTree.EcatTree.NodePath path = ecatTree.GetSelectedNodePath();
            if (path == null)
            {
                ts.SelectedEcatTreeNode = "";
            }
            else
            {
                ts.SelectedEcatTreeNode = ecatTree.GetSelectedNodePath().ToString();
            }
            ts.columnDisplayIndices = lvModels.ColumnDisplayIndices;
            ts.clearFilterOnFolderChange = this.clearOnFolderChangeToolStripMenuItem.Checked;

            string file = viewStateFile;
            // viewStateFile stays null unless Initialize completed with a working database, so
            // nothing is written in that case. Write errors are ignored.
            if (file != null)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                    System.IO.Stream s = File.Open(file, FileMode.Create);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bf.Serialize(s, ts);
                    s.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Saves the state first, while the tree and list still exist. Then it disposes the
        /// remoting client, the list and db, and calls the base method last. That call raises
        /// HandleDestroyed, so EcatUserControl_HandleDestroyed runs after these disposals.
        /// </summary>
        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            SaveState();

            if (remotingClient != null)
            {
                remotingClient.Dispose();
            }

            lvModels.Dispose();

            if (db != null)
            {
                lock (db)
                {
                    ((IDisposable)db).Dispose();
                }
            }

            DeInitWatcher();
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in LoadDbAssembly.
            AppDomain.CurrentDomain.AssemblyResolve -= new System.ResolveEventHandler(appDomain_AssemblyResolve);
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Applies only while a model list is selected (ModelListId &gt; 0). Each selected item is
        /// removed on its own, and each failure shows its own message box.
        /// </summary>
        private void removeFromModelListToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            int modelListId = EcatTree.ModelListId;
            if (modelListId > 0)
            {
                foreach (ListViewItem selectedItem in lvModels.GetSelectedItems())
                {
                    ModelListViewItem item = selectedItem as ModelListViewItem;
                    if (item != null)
                    {
                        if (db.RemoveModelFromModelList(modelListId, item.Id))
                        {
                            lvModels.NeedSearch = true;
                        }
                        else
                        {
                            MessageBox.Show(EcatUc.ErrorRemovingModelsFromList);
                        }
                    }
                }
            }
        }

        private void modifyAttributesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            List<int> modelIds = new List<int>();
            bool showWarning = false;
            System.Collections.ICollection selectedItems = lvModels.GetSelectedItems();
            foreach (ListViewItem selectedItem in selectedItems)
            {
                ModelListViewItem item = selectedItem as ModelListViewItem;
                if (item.Url != null && item.Url.ToLower(CultureInfo.InvariantCulture).StartsWith("file:///") && helpers.IsVcmFile(item.Url))
                {
                    modelIds.Add(item.Id);
                }
                else if(!showWarning)
                {                    
                    MessageBox.Show(EcatUc.ErrorCannotEditRemoteFiles);
                    showWarning = true;
                }
            }
            
                        
            if (modelIds.Count > 0)
            {
                AttributeEditDialog dialog = new AttributeEditDialog(this.db, this.BackColor, WindowBackgroundColor, modelIds, this);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// After a Yes, local items are deleted from disk by their converted path, and failures
        /// show a message and are logged. Non-local items cannot be deleted and show the same
        /// message.
        /// </summary>
        private void deleteModelToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show(EcatUc.PromptConfirmDelete, EcatUc.HeaderConfirmDelete, MessageBoxButtons.YesNo)
                == DialogResult.Yes)
            {
                foreach (ListViewItem selectedItem in lvModels.GetSelectedItems())
                {
                    ModelListViewItem item = selectedItem as ModelListViewItem;
                    if (item != null)
                    {
                        if (item.Url.ToLower(CultureInfo.InvariantCulture).StartsWith("file:///"))
                        {
                            try
                            {
                                File.Delete(helpers.UrlToPath(item.Url));
                            }
                            catch (Exception fileError)
                            {
                                try
                                {
                                    MessageBox.Show(string.Format(EcatUc.ErrorCannotDeleteModel, item.Name, item.Url));
                                }
                                catch (Exception msgError)
                                {
                                    helpers.LogError("deleteModelToolStripMenuItem_Click MessageBox", msgError);
                                }
                                helpers.LogError("deleteModelToolStripMenuItem_Click file delete", fileError);
                            }
                        }
                        else
                        {
                            try
                            {
                                MessageBox.Show(string.Format(EcatUc.ErrorCannotDeleteModel, item.Name, item.Url));
                            }
                            catch (Exception msgError)
                            {
                                helpers.LogError("deleteModelToolStripMenuItem_Click MessageBox", msgError);
                            }
                        }                            
                    }
                }
            }
        }

        private void viewRevisionsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ShowRevisionViewer(lvModels.CurrentModelId);
        }

        /// <summary>
        /// Shows the dialog only for a positive model id. The dialog exists only when Initialize
        /// found a working database.
        /// </summary>
        internal void ShowRevisionViewer(int modelId)
        {
            if (modelId > 0)
            {
                revisionViewerDialog.ModelId = modelId;
                revisionViewerDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Same as ShowRevisionViewer, but it also does nothing when the dialog was never created.
        /// </summary>
        internal void ShowProblemViewer(int modelId)
        {
            if (modelId > 0 && revisionViewerDialog != null)
            {
                revisionViewerDialog.ModelId = modelId;
                revisionViewerDialog.ShowDialog();
            }
        }

        private EcatUserControlListener listener;

        /// <summary>
        /// One listener at a time: a new one replaces the previous one, and each On... method
        /// checks for null before calling it.
        /// </summary>
        public void SetListener(EcatUserControlListener l)
        {
            listener = l;
        }

        public void ClearListener()
        {
            listener = null;
        }

        /// <summary>
        /// Adds the command to the model context menu once; a null or empty name removes all added
        /// commands. A click raises RunModelContextCommand for each selected model.
        /// </summary>
        public void AddModelContextCommand(string commandName)
        {
            if (string.IsNullOrEmpty(commandName))
            {
                foreach (ToolStripItem item in modelContextCommands)
                {
                    cmModels.Items.Remove(item);
                }
                modelContextCommands.Clear();
            }
            else if (!cmModels.Items.ContainsKey(commandName))
            {
                // The Name is the command text. modelContextCommand_Click sends it back as
                // CommandName, and the ContainsKey test above uses it to skip duplicates.
                ToolStripMenuItem item = new ToolStripMenuItem(commandName);
                item.Name = commandName;
                item.Click += new System.EventHandler(modelContextCommand_Click);
                cmModels.Items.Add(item);
                modelContextCommands.Add(item);
            }
        }

        /// <summary>
        /// Tracks only the items added through AddModelContextCommand, so clearing them leaves the
        /// designer-built items in cmModels.
        /// </summary>
        private List<ToolStripItem> modelContextCommands = new List<ToolStripItem>();

        /// <summary>
        /// For each selected model, the host receives the command name, the model's URL, and the
        /// vcid from the model's first row when that is not null. An exception from one call is
        /// logged and the loop moves on to the next model.
        /// </summary>
        private void modelContextCommand_Click(object sender, System.EventArgs e)
        {
            ToolStripItem command = (ToolStripItem)sender;
            foreach (ListViewItem selectedItem in lvModels.GetSelectedItems())
            {
                ModelListViewItem item = selectedItem as ModelListViewItem;
                if (item != null && listener != null)
                {
                    RunModelContextCommandEventArgs args = new RunModelContextCommandEventArgs();
                    args.CommandName = command.Name;
                    args.ModelUri = item.Url;
                    System.Data.DataTable model;
                    lock (db)
                    {
                        model = db.GetModel(item.Id);
                    }
                    if (model != null && model.Rows.Count > 0 && model.Rows[0]["vcid"] != System.DBNull.Value)
                    {
                        args.ModelVcid = (string)model.Rows[0]["vcid"];
                    }
                    try
                    {
                        listener.RunModelContextCommand(this, args);
                    }
                    catch (Exception exc)
                    {
                        helpers.LogError("EcatUserControl.RunModelContextCommand", exc);
                    }
                }
            }
        }

        /// <summary>
        /// When validFilter is false the header is cleared. Otherwise a count of 1 gets the
        /// singular text, and any other count, including 0, gets the formatted plural text.
        /// </summary>
        internal void ShowStatusGbModelsStatus(int items, bool validFilter)
        {
            if (validFilter)
            {
                if (items == 1)
                {
                    gbModels.Text = EcatUc.HeaderModelsOneItem;
                }
                else
                {
                    gbModels.Text = string.Format(EcatUc.HeaderModelsNItems, items);
                }                
            }
            else if (!validFilter)
            {
                gbModels.Text = "";
            }                   
        }

        /// <summary>
        /// Forwards to the remoting client, so it needs Initialize to have created that client.
        /// </summary>
        internal void SynchronizeRemoteDb(int id)
        {
            remotingClient.SynchronizeRemoteDb(id);
        }

        /// <summary>
        /// Asks the remoting client for a rescan, then refreshes the whole tree.
        /// </summary>
        internal void RescanFileSystem()
        {
            remotingClient.RescanFileSystem();
            RefreshEcatTree();
        }

        /// <summary>
        /// May be called from any thread. Calls from other threads are queued to the UI thread with
        /// BeginInvoke and return at once, and calls made before the handle exists are dropped.
        /// </summary>
        internal void IndicateWatcherWorking(WatcherWorkingState state)
        {
            if (this.IsHandleCreated)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new WatcherWorkingDelegate(DoIndicateWatcherWorking), state);
                }
                else
                {
                    DoIndicateWatcherWorking(state);
                }
            }
        }

        /// <summary>
        /// Re-enters itself on the UI thread when needed, then rebuilds the grouping menus and
        /// resets the attribute cache in db.
        /// </summary>
        internal void AttributesChanged()
        {
            if (this.IsHandleCreated)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new VoidDelegate(AttributesChanged));
                }
                else
                {
                    PopulateBrowseByDropDowns();
                    lock (db)
                    {
                        db.ResetAttributesCache();
                    }
                }
            }
        }

        private void ProcessingOnRefreshSearchTimerCallback(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Holds the pnProcessing lock that Animate and pnProcessing_Paint also take, so swapping
        /// the image and painting do not interleave. Any state other than Idle counts as busy.
        /// </summary>
        private void DoIndicateWatcherWorking(WatcherWorkingState state)
        {
            lock (pnProcessing)
            {
                bool on = state != WatcherWorkingState.Idle;

                pnProcessing.Visible = true;

                if (on)
                {
                    TelveVo.EcatUi.EcatTree.FileSystemLevel1RootNode.flagProcessing = true;
                    pnProcessing.BackgroundImageLayout = ImageLayout.Center;
                    pnProcessing.BackgroundImage = imgProcessingOn;
                    // Registering the handler starts frame-change notifications for the animated
                    // image; StopAnimate with an equal delegate ends them when the watcher goes
                    // idle.
                    Drawing.ImageAnimator.Animate(imgProcessingOn, new EventHandler(this.Animate));
                    if (this.IsHandleCreated)
                    {
                        // Only the exact combination of both flags gets the combined text.
                        // ProcessingFiles alone gets the local text, and every other busy state,
                        // including SynchronizingRemoteDb alone, gets the remote text.
                        if (state == (WatcherWorkingState.ProcessingFiles | WatcherWorkingState.SynchronizingRemoteDb))
                        {
                            toolTip.SetToolTip(pnProcessing, EcatUc.ToolTipFileDbSyncingLocalAndRemote + ' ' + EcatUc.ToolTipFileDbIncompleteWarning);
                        }
                        else if (state == WatcherWorkingState.ProcessingFiles)
                        {
                            toolTip.SetToolTip(pnProcessing, EcatUc.ToolTipFileDbSyncingLocal + ' ' + EcatUc.ToolTipFileDbIncompleteWarning);
                        }
                        else
                        {
                            toolTip.SetToolTip(pnProcessing, EcatUc.ToolTipFileDbSyncingRemote + ' ' + EcatUc.ToolTipFileDbIncompleteWarning);
                        }
                    }
                }
                else
                {
                    
                    // Going idle also requests a new search and clears the list's image cache
                    // before it resets the shared processing flag.
                    pnProcessing.BackgroundImageLayout = ImageLayout.Center;
                    pnProcessing.BackgroundImage = imgProcessingOff;
                    Drawing.ImageAnimator.StopAnimate(imgProcessingOn, new EventHandler(this.Animate));

                    if (this.IsHandleCreated)
                    {
                        toolTip.SetToolTip(pnProcessing, EcatUc.ToolTipFileDbUpToDate);
                    }

                    lvModels.NeedSearch = true;
                    lvModels.ClearImageCache();
                    // This static flag is shared with FileSystemLevel1RootNode; it is set while
                    // busy and cleared here when idle.
                    TelveVo.EcatUi.EcatTree.FileSystemLevel1RootNode.flagProcessing = false;
                }
            }
        }

        /// <summary>
        /// Uses TryEnter without waiting, so if DoIndicateWatcherWorking or a paint holds the lock,
        /// this frame's invalidation is skipped instead of blocking the UI thread.
        /// </summary>
        private void Animate()
        {
            if (System.Threading.Monitor.TryEnter(pnProcessing))
            {
                try
                {
                    if (pnProcessing.BackgroundImage == imgProcessingOn)
                    {
                        pnProcessing.Invalidate();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(pnProcessing);
                }
            }
        }

        /// <summary>
        /// ImageAnimator reports frame changes on its own thread, so this handler moves to the UI
        /// thread before invalidating.
        /// </summary>
        private void Animate(object sender, System.EventArgs args)
        {
            if (this.IsHandleCreated)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new VoidDelegate(Animate));
                }
                else
                {
                    Animate();
                }
            }
        }

        /// <summary>
        /// Waits up to 1000 ms for the lock and draws nothing if it cannot get it. The image is
        /// centred: a 40x30 panel with a 16x16 image draws at (12, 7). Graphics errors and
        /// null-argument errors are swallowed.
        /// </summary>
        private void pnProcessing_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (System.Threading.Monitor.TryEnter(pnProcessing, 1000))
                {
                    try
                    {
                        e.Graphics.Clear(pnProcessing.BackColor);
                        if (pnProcessing.BackgroundImage == imgProcessingOn)
                        {
                            // UpdateFrames moves the animated image to its current frame before it
                            // is drawn.
                            Drawing.ImageAnimator.UpdateFrames();
                            e.Graphics.DrawImage(imgProcessingOn, new Drawing.Rectangle((pnProcessing.Width - imgProcessingOn.Width) / 2, (pnProcessing.Height - imgProcessingOn.Height) / 2, imgProcessingOn.Width, imgProcessingOn.Height));
                        }
                        else
                        {
                            e.Graphics.DrawImage(imgProcessingOff, new Drawing.Rectangle((pnProcessing.Width - imgProcessingOff.Width) / 2, (pnProcessing.Height - imgProcessingOff.Height) / 2, imgProcessingOff.Width, imgProcessingOff.Height));
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(pnProcessing);
                    }
                }
            }
            catch (ExternalException) { }
            catch (ArgumentNullException) { }
        }

        /// <summary>
        /// After db is updated, the list is searched again only when the tree is showing the
        /// CurrentlyOpen default model list.
        /// </summary>
        public void AddComponentToCurrentlyOpenLayout(string vcid)
        {
            bool succeededToAdd;
            lock (db)
            {
                succeededToAdd = db.AddComponentToCurrentlyOpenLayout(vcid);
            }

            if (ecatTree.CurrentNode != null && ecatTree.CurrentRootNodeId == TelveVo.EcatUi.EcatTree.EcatTree.NodeId.ModelLists)
            {
                ModelListSubNode mnode = ecatTree.CurrentNode as ModelListSubNode;
                if (mnode != null && mnode.DefaultListId == DefaultModelList.CurrentlyOpen)
                {
                    this.NeedSearch = true;
                }
            }
        }

        /// <summary>
        /// Creates the list for UserId and adds each URL that db maps to a positive model id.
        /// Unknown URLs are skipped, and nothing is added when the new list id is not positive.
        /// </summary>
        [ComVisible(true)]
        public void CreateModelList(string listName, string[] urls)
        {
            int newListId;
            lock (db)
            {
                newListId = db.AddNewModelList(listName, this.UserId);
            }
            if (newListId > 0)
            {
                foreach (string url in urls)
                {
                    int modelId = db.GetModelIdByUrl(url);
                    if (modelId > 0)
                    {
                        db.AddModelToModelList(newListId, modelId);
                    }
                }
            }
        }

        public void RefreshEcatTree()
        {
            ecatTree.RefreshAll();
        }

        /// <summary>
        /// Same refresh rule as AddComponentToCurrentlyOpenLayout: a new search only when the
        /// CurrentlyOpen list is shown.
        /// </summary>
        public void RemoveComponentFromCurrentlyOpenLayout(string vcid)
        {
            lock (db)
            {
                db.RemoveComponentFromCurrentlyOpenLayout(vcid);
            }

            if (ecatTree.CurrentNode != null && ecatTree.CurrentRootNodeId == TelveVo.EcatUi.EcatTree.EcatTree.NodeId.ModelLists)
            {
                ModelListSubNode mnode = ecatTree.CurrentNode as ModelListSubNode;
                if (mnode != null && mnode.DefaultListId == DefaultModelList.CurrentlyOpen)
                {
                    this.NeedSearch = true;
                }
            }
        }

        /// <summary>
        /// Replaces the whole set in db, then follows the same refresh rule as
        /// AddComponentToCurrentlyOpenLayout.
        /// </summary>
        public void ReplaceCurrentlyOpenComponents(string[] vcids)
        {
            lock (db)
            {
                db.ReplaceCurrentlyOpenComponents(vcids);
            }

            if (ecatTree.CurrentNode != null && ecatTree.CurrentRootNodeId == TelveVo.EcatUi.EcatTree.EcatTree.NodeId.ModelLists)
            {
                ModelListSubNode mnode = ecatTree.CurrentNode as ModelListSubNode;
                if (mnode != null && mnode.DefaultListId == DefaultModelList.CurrentlyOpen)
                {
                    this.NeedSearch = true;
                }
            }
        }

        public void ResizeControl(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// The tree updates its own state first, then the list/browser switch happens, the filter
        /// is cleared if that option is checked, and the search checkbox is reset.
        /// cbxAll_CheckedChanged is called directly because setting Checked to false when it
        /// already is false raises no CheckedChanged, and the header and search still need
        /// refreshing.
        /// </summary>
        private void ecatTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            ecatTree.NodeSelected();
            ToggleWebBrowser();
            if (this.clearOnFolderChangeToolStripMenuItem.Checked)
            {
                this.tbxSearch.Text = "";
            }
            this.cbxAll.Checked = false;
            cbxAll_CheckedChanged(sender, null);
        }

        /// <summary>
        /// Shows the failure message when there is no listener, when the listener reports Succeeded
        /// as false, or when it throws SEHException. Other exceptions propagate to the
        /// CreateComponentPackageFrom... callers, which log them.
        /// </summary>
        internal void OnCreateComponentPackage(CreateComponentPackageEventArgs args)
        {
            bool succeeded = false;
            if (listener != null)
            {
                try
                {
                    listener.CreateComponentPackage(this, ref args);
                    succeeded = args.Succeeded;
                }
                catch (System.Runtime.InteropServices.SEHException exc)
                {
                    helpers.LogError("EcatUserControl.OnCreateComponentPackage", exc);
                    succeeded = false;
                }
            }
            if (!succeeded)
            {
                MessageBox.Show(EcatUc.ErrorPackageCreationFailed);
            }
        }

        /// <summary>
        /// Returns true only when db has a URL for the model and the listener call returns without
        /// throwing. With no listener the result is false.
        /// </summary>
        internal bool ModifyAttributes(int modelId, string[] attributeNames, string[] values)
        {
            bool succeeded = false;
            string url;
            lock (db)
            {
                url = db.GetModelUrl(modelId);
            }
            if (url != null)
            {
                TelveVo.EcatUi.Events.ModifyAttributeEventArgs args = new TelveVo.EcatUi.Events.ModifyAttributeEventArgs();
                args.Uri = url;
                args.AttributeNames = attributeNames;
                args.AttributeValues = values;
                if (listener != null)
                {
                    try
                    {
                        listener.ModifyAttribute(this, args);
                        succeeded = true;
                    }
                    catch (System.Exception exc)
                    {
                        helpers.LogError("EcatUserControl.ModifyAttributes", exc);
                    }
                }
            }
            return succeeded;
        }

        private float previousGbBrowseHeight = float.MinValue;
        private float previousHeight = float.MinValue;
        /// <summary>
        /// Keeps the browse box's share of the height when the control is resized. A box of 200 in
        /// a 400 control that grows to 600 becomes 200/400*600 = 300, then is clamped to at least
        /// 50 and at most the height minus 100 (500). The upper bound is applied last, so it wins
        /// on very small controls. The first call only records the sizes.
        /// </summary>
        private void EcatUserControl_Resize(object sender, System.EventArgs e)
        {
            if(previousGbBrowseHeight != float.MinValue && previousHeight != float.MinValue)
            {
                gbBrowse.Height = (int)(previousGbBrowseHeight / previousHeight * this.ClientRectangle.Height);
                gbBrowse.Height = Math.Min(Math.Max(50,gbBrowse.Height),this.ClientRectangle.Height - 100);
            }
            previousGbBrowseHeight = gbBrowse.Height;
            previousHeight = this.ClientRectangle.Height;
        }

        /// <summary>
        /// Records splitter drags and other direct changes, so the next control resize scales from
        /// the new height.
        /// </summary>
        private void gbBrowse_Resize(object sender, System.EventArgs e)
        {
            previousGbBrowseHeight = gbBrowse.Height;
        }

        /// <summary>
        /// Collects the .vcm URLs of the list's models. Each target path is only the file name, so
        /// the package has no folders.
        /// </summary>
        internal void CreateComponentPackageFromModelList(string targetFile, int listId, TelveVo.ModelDb.TypeLib.DefaultModelList defaultListId, string sourcePath)
        {
            if (targetFile != null && targetFile.Length > 0)
            {
                List<string> urls = new List<string>();
                List<string> targets = new List<string>();
                DbDataReader reader;
                lock (db)
                {
                    reader = db.GetModelListModels(listId, defaultListId, sourcePath);
                    while (reader.Read())
                    {
                        string url = (string)reader["url"];
                        // Only .vcm entries are packaged, and the reader is closed while the db
                        // lock is still held.
                        if (helpers.IsVcmFile(url))
                        {
                            urls.Add(url);
                            string target = Path.GetFileName(url);
                            targets.Add(target);
                        }
                    }
                    reader.Close();
                }
                CreateComponentPackageEventArgs eventArgs = new CreateComponentPackageEventArgs();
                eventArgs.ComponentURIList = urls.ToArray();
                eventArgs.TargetPathList = targets.ToArray();
                eventArgs.TargetUri = helpers.PathToUrl(targetFile);
                eventArgs.Succeeded = false;
                try
                {
                    OnCreateComponentPackage(eventArgs);
                }
                catch (Exception exc)
                {
                    helpers.LogError(exc);
                }
            }
        }

        /// <summary>
        /// Packages the .vcm models under a local directory URL, with paths relative to it. With a
        /// 10-character directory URL, an entry of the form dir/sub/a.vcm becomes sub/a.vcm after
        /// the directory and one separator character are skipped. The length check ensures at least
        /// one character remains.
        /// </summary>
        internal void CreateComponentPackageFromLocalDirectory(string targetFile, string directoryUrl)
        {
            if (targetFile != null && targetFile.Length > 0)
            {
                List<string> urls = new List<string>();
                List<string> targets = new List<string>();
                DbDataReader reader;
                lock (db)
                {
                    reader = db.GetModelsReader(" ", true, true, false, false, null, null, -1, directoryUrl, -1, db.GetUserId(), true, false);
                    while (reader.Read())
                    {
                        string url = (string)reader["Url_0_"];
                        if (helpers.IsVcmFile(url) && url.Length > directoryUrl.Length + 1)
                        {
                            urls.Add(url);
                            string target = url.Substring(directoryUrl.Length + 1);
                            targets.Add(target);
                        }
                    }
                    reader.Close();
                }
                CreateComponentPackageEventArgs eventArgs = new CreateComponentPackageEventArgs();
                eventArgs.ComponentURIList = urls.ToArray();
                eventArgs.TargetPathList = targets.ToArray();
                eventArgs.TargetUri = helpers.PathToUrl(targetFile);
                eventArgs.Succeeded = false;
                try
                {
                    OnCreateComponentPackage(eventArgs);
                }
                catch (Exception exc)
                {
                    helpers.LogError(exc);
                }
            }

        }

        /// <summary>
        /// Targets are the remote URLs with the length of their CommonStartingSubstring cut off and
        /// then URL-decoded, so %20 becomes a space. When that common part is empty or the step
        /// throws, no package is requested and no message is shown.
        /// </summary>
        internal void CreateComponentPackageFromRemoteDirectory(string targetFile, int remotePathId)
        {
            if (targetFile != null && remotePathId > 0)
            {
                List<string> urls = new List<string>();
                List<string> targets = new List<string>();
                DbDataReader reader;
                lock (db)
                {
                    reader = db.GetModelsReader(null, true, true, false, false, null, null, -1, null, remotePathId, db.GetUserId(), false, true);
                    while (reader.Read())
                    {
                        string url = (string)reader["Url_0_"];
                        if (helpers.IsVcmFile(url))
                        {
                            urls.Add(url);
                            targets.Add(url);
                        }
                    }
                    reader.Close();
                }

                //remove common part
                bool operationSucceeded = false;
                try
                {
                    string commonPart = Ecathelpers.CommonStartingSubstring(targets);
                    if (commonPart.Length > 0)
                    {
                        for (int i = 0; i < targets.Count; i++)
                        {
                            targets[i] = Web.HttpUtility.UrlDecode(targets[i].Substring(commonPart.Length));
                        }
                        operationSucceeded = true;
                    }
                }
                catch
                {
                    //ouch, maybe something unusual within an url, where this algorith goes wrong
                }

                if (operationSucceeded)
                {
                    CreateComponentPackageEventArgs eventArgs = new CreateComponentPackageEventArgs();
                    eventArgs.ComponentURIList = urls.ToArray();
                    eventArgs.TargetPathList = targets.ToArray();
                    eventArgs.TargetUri = helpers.PathToUrl(targetFile);
                    eventArgs.Succeeded = false;
                    try
                    {
                        OnCreateComponentPackage(eventArgs);
                    }
                    catch (Exception exc)
                    {
                        helpers.LogError(exc);
                    }
                }
            }
        }

        private string eCatPath;
        
        private void EcatUserControl_Load(object sender, System.EventArgs e)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\eCatPaths.vc";

            if (System.IO.File.Exists(path))
            {
                TextReader tr = new StreamReader(path);

                string savedRootText = "";
                string savedNodeText = "";
                string line = "";
                int i = 1;
                while ((line = tr.ReadLine()) != null)
                {
                    switch (i)
                    {
                        case 1:
                            savedRootText = line;
                            break;
                        case 2:
                            savedNodeText = line;
                            break;
                        case 3:

                            break;
                    }
                    i++;
                }

                tr.Close();

                string websFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\eCatWebs.vc";
                if (System.IO.File.Exists(websFile))
                {
                    TextReader tr2 = new StreamReader(websFile);

                    string siteName = "";
                    string siteUrl = "";
                    int j = 1;
                    // eCatWebs.vc is read in name/URL line pairs. Each complete pair is stored
                    // unless the URL is empty or about:blank in any letter case, and the site
                    // whose name matches the saved node text is loaded into the browser. A final
                    // name with no URL line is dropped.
                    while ((line = tr2.ReadLine()) != null)
                    {
                        switch (j)
                        {
                            case 1:
                                siteName = line;
                                break;
                            case 2:
                                siteUrl = line;
                                break;
                        }
                        j++;
                        if (j == 3)
                        {
                            if (siteUrl != "" && siteUrl.ToUpper().CompareTo("ABOUT:BLANK") // the default when no website is defined
                            != 0)
                            {
                                // The key is the site's node text; webBrowser_Navigated later
                                // updates the same key.
                                ecatTree.eCatWeb.Add(siteName, siteUrl);
                                if (siteName.CompareTo(savedNodeText) == 0) //navigate to selected website page
                                {
                                    this.webBrowser.Navigate(siteUrl);
                                }
                            }
                            j = 1;
                        }
                    }

                    tr2.Close();
                }

                // With a saved child text, only roots whose text matches the saved root text are
                // searched for a child with that text, and the first match is selected. With no
                // child text, the first root with the saved text is selected. Nothing is selected
                // when nothing matches.
                foreach (TreeNode rootNode in ecatTree.Nodes)
                {
                    if (savedNodeText.CompareTo("") != 0)//if last node was a subnode it will end up here
                    {
                        if (rootNode.Text.CompareTo(savedRootText) != 0)
                        {
                            continue;
                        }
                        bool found = false;
                        foreach (TreeNode childNode in rootNode.Nodes)
                        {
                            if (childNode.Text.CompareTo(savedNodeText) == 0)
                            {
                                ecatTree.SelectedNode = childNode;
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else//else last node was root node, and relevant root node only should be selected
                    {
                        if (rootNode.Text.CompareTo(savedRootText) == 0)
                        {
                            ecatTree.SelectedNode = rootNode;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the tree view menu 27 pixels below the top of labelView. labelView_Click forwards
        /// here with null arguments, which this handler does not use.
        /// </summary>
        private void panelDropView_MouseClick(object sender, MouseEventArgs e)
        {
            cmViewTree.Show(labelView, new Drawing.Point(0, 27));
        }

        private void panelDropGroup_MouseClick(object sender, MouseEventArgs e)
        {
            cmGroupComponents.Show(labelGroup, new Drawing.Point(0, 27));
        }

        private void labelGroup_Click(object sender, System.EventArgs e)
        {
            panelDropGroup_MouseClick(this, null);
        }

        private void labelView_Click(object sender, System.EventArgs e)
        {
            panelDropView_MouseClick(this, null);
        }

        private void clbView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Same pattern for the list view menu, opened 33 pixels below the top of the icon panel.
        /// </summary>
        private void panelViewModels_Click(object sender, System.EventArgs e)
        {
            cmViewModels.Show(panelViewModelsIcon, new Drawing.Point(0, 33));
        }

        private void labelViewModels_Click(object sender, System.EventArgs e)
        {
            panelViewModels_Click(this, null);
        }

        private void panelViewModelsIcon_Click(object sender, System.EventArgs e)
        {
            panelViewModels_Click(this, null);
        }

        /// <summary>
        /// Both this menu and the view submenu in cmModels pass the clicked item's text and both
        /// menus to lvModels.SetView.
        /// </summary>
        private void cmViewModels_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem item = cmModels.Items["viewToolStripMenuItem"] as ToolStripMenuItem;
            ToolStripItemCollection viewsToolStripMenu = (item != null) ? item.DropDownItems : null;
            lvModels.SetView(e.ClickedItem.Text, cmViewModels, viewsToolStripMenu);
        }

        /// <summary>
        /// Toggles the check by hand, since CheckOnClick is off for these items, and applies it to
        /// the root node whose NodeId is stored in Tag.
        /// </summary>
        private void cmViewTree_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem clickedItem = e.ClickedItem as ToolStripMenuItem;
            if (clickedItem != null)
            {
                clickedItem.Checked = !clickedItem.Checked;
                ecatTree.SetNodeVisible((EcatTree.EcatTree.NodeId)clickedItem.Tag, clickedItem.Checked);
            }
        }

        private void cmGroupComponents_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        private void viewToolStripMenuItemSubItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;
            if (clickedItem != null)
            {
                ToolStripMenuItem item = cmModels.Items["viewToolStripMenuItem"] as ToolStripMenuItem;
                ToolStripItemCollection viewsToolStripMenu = (item != null) ? item.DropDownItems : null;
                lvModels.SetView(clickedItem.Text, cmViewModels, viewsToolStripMenu);
            }
        }
        /// <summary>
        /// Acts only when the sender is a menu item; the list opens the folder of the selected
        /// item.
        /// </summary>
        private void openFolderInExplorerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;
            if (clickedItem != null)
            {
                lvModels.OpenSelectedItemFolder();
            }
        }

        /// <summary>
        /// Stores the page actually reached under the selected node's text. ToggleWebBrowser
        /// returns to that page, and EcatUserControl_HandleDestroyed writes it to eCatWebs.vc.
        /// </summary>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (ecatTree.eCatWeb.ContainsKey(ecatTree.SelectedNode.Text))
            {
                ecatTree.eCatWeb[ecatTree.SelectedNode.Text] = webBrowser.Url.AbsoluteUri;
            }
            else
            ecatTree.eCatWeb.Add(ecatTree.SelectedNode.Text, webBrowser.Url.AbsoluteUri);
        }

        private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }
    }
}
