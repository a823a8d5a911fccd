/*
 * The dialog trims the name and rejects empty input. It then asks the shared database, under a
 * lock, to add the list for userId. On success it records the name and closes with OK. Cancel and
 * Escape close it through the Cancel button's DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi
{
    /// <summary>
    /// Asks for the name of a new model list and creates it for the user on OK. An empty name, or
    /// a list the database refuses to create, keeps the dialog open. ListName is the name that was
    /// created.
    /// </summary>
    public class ModelListDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.TextBox tbxName;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private EcatDbInterface db;
        private int userId;
        private string listName;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelListDialog));
            this.lblPrompt = new System.Windows.Forms.Label();
            this.tbxName = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            resources.ApplyResources(this.lblPrompt, "lblPrompt");
            this.lblPrompt.Name = "lblPrompt";
            resources.ApplyResources(this.tbxName, "tbxName");
            this.tbxName.Name = "tbxName";
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tbxName);
            this.Controls.Add(this.lblPrompt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ModelListDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ModelListDialog(EcatDbInterface db, Color backColor, Color windowBackColor, int userId)
        {
            // This must run first so the controls exist before their colours and prompt are set.
            // The prompt set afterwards replaces the text the resources applied.
            InitializeComponent();
            this.db = db;
            this.userId = userId;
            this.BackColor = backColor;
            tbxName.BackColor = windowBackColor;
            lblPrompt.Text = EcatUc.PromptInputModelListName;
        }

        public string ListName
        {
            get { return listName; }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = tbxName.Text.Trim();
            if (name.Length == 0)
            {
                MessageBox.Show(EcatUc.ErrorNameEmpty);
                return;
            }
            int newListId;
            // The lock on db runs this call one at a time with any other code that locks the same
            // database object.
            lock (db)
            {
                newListId = db.AddNewModelList(name, userId);
            }
            // Only a positive id counts as created. Zero or less keeps the dialog open with no
            // message, and ListName stays null.
            if (newListId > 0)
            {
                listName = name;
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        }
    }
}
