/*
 * Lets the user set attribute values on several models at once. The constructor reads attribute
 * rows from the database under a lock on the database object. For user attributes and for type,
 * name and description, it builds a labelled combo box pre-filled with that attribute's known
 * values, with an "unchanged" entry on top. It then adds one free row for a new attribute name and
 * value. On OK, only combos moved off the "unchanged" entry, plus the new row if its name was
 * edited, become parallel name and value arrays. These go to the user control for each edited
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi
{


    public class AttributeEditDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private Button btnOk;
        private Button btnCancel;
        private Panel panelAttrs;
        private Panel panelButtons;
        /// <summary>
        /// Combo for each attribute id; the OK handler walks these keys to find changed values.
        /// </summary>
        private Dictionary<int, ComboBox> attributeComboboxes =
            new Dictionary<int, ComboBox>();
        /// <summary>
        /// The uiname for each attribute id. It, not the raw name column, is the attribute name
        /// sent on OK.
        /// </summary>
        private Dictionary<int, string> attributeNames =
            new Dictionary<int, string>();

        private EcatDbInterface db;
        private EcatUserControl ecatUc;
        private ResourceManager resourceManager;
        private Panel panel1;
        private Color backColor;
        private Color windowBackColor;
        /// <summary>
        /// Every id here gets the same name and value arrays when OK is pressed.
        /// </summary>
        private List<int> editedModelIds;
        private TextBox tbxNewAttributeName;
        /// <summary>
        /// Reused as the per-row combo while the rows are built, then reassigned to the
        /// new-attribute row's combo, which it holds from then on.
        /// </summary>
        private ComboBox cmbNewAttributeValue;


        protected override void Dispose(bool disposing)
        {

            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// InitializeComponent must run first because population adds rows to panelAttrs and sizes
        /// against panelButtons. The window colour must be stored before PopulateAttributeControls,
        /// which paints every combo with it.
        /// </summary>
        public AttributeEditDialog(EcatDbInterface db,
            Color backColor,
            Color windowBackColor,
            List<int> editedModelIds,
            EcatUserControl ecatUc)
            : base()
        {
            this.InitializeComponent();
            this.db = db;
            this.ecatUc = ecatUc;
            // Label text comes from looking up each row's uiname in this resource set.
            this.resourceManager = new DefaultingResourceManager("TelveVo.EcatUi.AttributeNames",
                System.Reflection.Assembly.GetExecutingAssembly());
            this.BackColor = backColor;
            this.editedModelIds = editedModelIds;
            this.backColor = backColor;
            this.windowBackColor = windowBackColor;
            this.PopulateAttributeControls();
        }

        #region Populating of controls methods

        private void PopulateAttributeControls()
        {
            // Locking the shared database object keeps this reader from overlapping other code
            // that locks it. The nested lock in PopulateAttributeContents succeeds because Monitor
            // locks are re-entrant on the same thread.
            lock (this.db)
            {
                DbDataReader r = db.GetAttributesReader(false, null, 0, true, false, false, false);
                int controlOffset = 0;
                if (r != null)
                {
                    while (r.Read())
                    {
                        string attributeName = (string)r["name"];
                        // A row is kept only when its userattribute flag is true or its name is
                        // type, name or description; all other attributes get no row.
                        if (!((bool)r["userattribute"] ||
                            attributeName.Equals("type") ||
                            attributeName.Equals("name") ||
                            attributeName.Equals("description")))
                            continue;
                        int id = (int)r["id"];
                        Label l = new Label();
                        l.Text = resourceManager.GetString((string)r["uiname"]);
                        l.Width = 150;
                        l.Dock = DockStyle.Left;
                        Panel p = new Panel();
                        p.Dock = DockStyle.Top;
                        // Each row is its label's height plus 5 pixels.
                        p.Height = l.Height + 5;
                        cmbNewAttributeValue = new ComboBox();
                        cmbNewAttributeValue.Name = "cbm" + l.Text;
                        cmbNewAttributeValue.Dock = DockStyle.Fill;
                        cmbNewAttributeValue.BackColor = this.windowBackColor;
                        cmbNewAttributeValue.DropDownStyle = ComboBoxStyle.DropDown;
                        PopulateAttributeContents(cmbNewAttributeValue, id);
                        // The Fill combo is added before the Left label so the label gets its 150
                        // pixels first; docking lays out controls in reverse of their collection
                        // order.
                        p.Controls.Add(cmbNewAttributeValue);

                        p.Controls.Add(l);

                        // Running height total. If a label is 23 pixels tall, the row is 28 and
                        // adds 33 with the gap.
                        controlOffset += p.Height + 5;

                        this.panelAttrs.Controls.Add(p);
                        // Moving each Top-docked row to the front makes it dock last, so rows
                        // appear top to bottom in reader order.
                        p.BringToFront();
                        // A repeated id overwrites the earlier combo in the map, though both rows
                        // stay on screen.
                        attributeComboboxes[id] = cmbNewAttributeValue;
                        attributeNames[id] = (string)r["uiname"];
                    }

                    r.Close();
                }
                // Controls for adding new attribute
                tbxNewAttributeName = new TextBox();
                // This default text acts as the "nothing entered" marker that the OK handler
                // compares against.
                tbxNewAttributeName.Text = EcatUc.LabelNewAttribute;
                tbxNewAttributeName.Width = 150;
                tbxNewAttributeName.BackColor = this.windowBackColor;
                tbxNewAttributeName.Dock = DockStyle.Left;

                cmbNewAttributeValue = new ComboBox();
                cmbNewAttributeValue.Name = "cbmNewAttribute";
                cmbNewAttributeValue.Dock = DockStyle.Fill;
                cmbNewAttributeValue.BackColor = this.windowBackColor;
                cmbNewAttributeValue.DropDownStyle = ComboBoxStyle.DropDown;


                Panel p2 = new Panel();
                p2.Dock = DockStyle.Top;
                p2.Height = tbxNewAttributeName.Height + 5;
                p2.Controls.Add(cmbNewAttributeValue);
                p2.Controls.Add(tbxNewAttributeName);
                controlOffset += p2.Height + 5;
                this.panelAttrs.Controls.Add(p2);
                p2.BringToFront();

                // The count is at least one here because p2 was just added. The form height
                // becomes the rows plus the button panel plus 40 pixels.
                if (panelAttrs.Controls.Count > 0)
                {
                    this.Height = controlOffset + panelButtons.Height + 40;
                }
            }
        }

        /// <summary>
        /// Fills one combo with the stored values of one attribute, skipping null names.
        /// BeginUpdate and EndUpdate hold off repainting while items are added.
        /// </summary>
        private void PopulateAttributeContents(ComboBox combo, int attributeId)
        {
            combo.BeginUpdate();
            lock (this.db)
            {
                DbDataReader r = db.GetAttributeValues(attributeId, null, 0);
                if (r != null)
                {
                    while (r.Read())
                    {
                        if (r["name"] != DBNull.Value)
                            combo.Items.Add((string)r["name"]);
                    }
                    r.Close();
                }
            }
            // The "unchanged" entry is always inserted at index 0 and selected, even when the
            // reader is null, so untouched combos are skipped on OK.
            combo.Items.Insert(0, EcatUc.LabelUnchanged);
            combo.SelectedItem = EcatUc.LabelUnchanged;
            combo.EndUpdate();
        }


        #endregion

        /// <summary>
        /// Sizes, positions and captions of these controls come from the form's resource file
        /// through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttributeEditDialog));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelAttrs = new System.Windows.Forms.Panel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.AccessibleDescription = null;
            this.btnOk.AccessibleName = null;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.BackgroundImage = null;
            this.btnOk.Font = null;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panelAttrs
            // 
            this.panelAttrs.AccessibleDescription = null;
            this.panelAttrs.AccessibleName = null;
            resources.ApplyResources(this.panelAttrs, "panelAttrs");
            this.panelAttrs.BackgroundImage = null;
            this.panelAttrs.Font = null;
            this.panelAttrs.Name = "panelAttrs";
            // 
            // panelButtons
            // 
            this.panelButtons.AccessibleDescription = null;
            this.panelButtons.AccessibleName = null;
            resources.ApplyResources(this.panelButtons, "panelButtons");
            this.panelButtons.BackgroundImage = null;
            this.panelButtons.Controls.Add(this.btnOk);
            this.panelButtons.Controls.Add(this.panel1);
            this.panelButtons.Controls.Add(this.btnCancel);
            this.panelButtons.Font = null;
            this.panelButtons.Name = "panelButtons";
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackgroundImage = null;
            this.panel1.Font = null;
            this.panel1.Name = "panel1";
            // 
            // AttributeEditDialog
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.panelAttrs);
            this.Controls.Add(this.panelButtons);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttributeEditDialog";
            this.Load += new System.EventHandler(this.AttributeEditDialog_Load);
            this.Shown += new System.EventHandler(this.AttributeEditDialog_Shown);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }



        /// <summary>
        /// Closes without applying anything.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Collects every changed attribute and applies the whole set to each edited model.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            List<string> newAttributes = new List<string>();
            List<string> newValues = new List<string>();
            foreach (int attributeId in attributeComboboxes.Keys)
            {
                ComboBox comboBox = attributeComboboxes[attributeId];
                String selectedText = comboBox.Text;
                // A combo still showing the "unchanged" text is left out. Any other text, typed or
                // picked, is sent as the new value.
                if (selectedText == null ||
                    selectedText.Equals(EcatUc.LabelUnchanged))
                    continue;
                newAttributes.Add(this.attributeNames[attributeId]);
                newValues.Add(selectedText);
            }
            // Add possible new attribute
            if (!this.tbxNewAttributeName.Text.Equals(EcatUc.LabelNewAttribute))
            {
                string newAttributeName = this.tbxNewAttributeName.Text;
                string newAttributeValue = this.cmbNewAttributeValue.Text;
                newAttributes.Add(newAttributeName);
                newValues.Add(newAttributeValue);
            }
            string[] atts = newAttributes.ToArray();
            string[] vals = newValues.ToArray();
            bool updateFailed = false;
            // With no changes, no update call is made and the dialog just closes.
            if (atts.Length > 0)
            {
                foreach (int editedModelId in this.editedModelIds)
                {
                    // Stops at the first model whose update fails: models before it keep their
                    // changes and later ones are not attempted.
                    if (!ecatUc.ModifyAttributes(editedModelId, atts, vals))
                    {
                        updateFailed = true;
                        break;
                    }
                }
                if (updateFailed)
                    MessageBox.Show(EcatUc.ErrorAttributeUpdateFailed);
            }
            // The dialog closes whether or not the updates succeeded.
            Close();
        }

        private void tbxName_KeyUp(object sender, KeyEventArgs e)
        {

        }

        private void AttributeEditDialog_Load(object sender, EventArgs e)
        {

        }

        private void AttributeEditDialog_Shown(object sender, EventArgs e)
        {

        }
    }
}
