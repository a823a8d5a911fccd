/*
 * Lets the user choose one of their model lists and save it as a component package file. The
 * constructor fills the drop-down from the database while holding a lock on the shared database
 * object. Package lists that belong to another process are filtered out at this point. On OK, the
 * shared save dialog asks for a file name, starting in the resolved "$My Layouts" folder when that
 * folder exists. The selected list's id, default-list kind and source path are then passed to the
 * user control's package creation method. Both database calls lock the same db object, so they are
 * serialized with other code that locks it.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TL = TelveVo.ModelDb.TypeLib;
using TelveVo.ModelDb.TypeLib;
using System.Resources;
using System.Reflection;
using System.Data.Common;
using System.Diagnostics;


namespace TelveVo.EcatUi
{
  public class ComponentPackageDialog : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private TL.EcatDbInterface db;
    private System.Windows.Forms.ComboBox cbModelLists;
    private System.Windows.Forms.Label lblPrompt;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Panel panel3;
    private System.Windows.Forms.Label lblPrompt2;
    private ResourceManager resourceManager;
    private Color WindowBackColor;
    private System.Windows.Forms.SaveFileDialog saveFileDialog;
    private EcatUserControl ecatUc;

    /// <summary>
    /// Carries the per-item data that CreateComponentPackageFromModelList needs, and is stored as
    /// the value of each drop-down entry.
    /// </summary>
    internal class ModelListValue
    {
      public int Id;
      public TL.DefaultModelList DefaultListId;
      public string SourcePath;
    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComponentPackageDialog));
      this.cbModelLists = new System.Windows.Forms.ComboBox();
      this.lblPrompt = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.panel2 = new System.Windows.Forms.Panel();
      this.btnOk = new System.Windows.Forms.Button();
      this.panel3 = new System.Windows.Forms.Panel();
      this.btnCancel = new System.Windows.Forms.Button();
      this.lblPrompt2 = new System.Windows.Forms.Label();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // cbModelLists
      // 
      this.cbModelLists.AccessibleDescription = null;
      this.cbModelLists.AccessibleName = null;
      resources.ApplyResources(this.cbModelLists, "cbModelLists");
      this.cbModelLists.BackgroundImage = null;
      this.cbModelLists.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbModelLists.Font = null;
      this.cbModelLists.FormattingEnabled = true;
      this.cbModelLists.Name = "cbModelLists";
      // 
      // lblPrompt
      // 
      this.lblPrompt.AccessibleDescription = null;
      this.lblPrompt.AccessibleName = null;
      resources.ApplyResources(this.lblPrompt, "lblPrompt");
      this.lblPrompt.Font = null;
      this.lblPrompt.Name = "lblPrompt";
      // 
      // panel1
      // 
      this.panel1.AccessibleDescription = null;
      this.panel1.AccessibleName = null;
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.BackgroundImage = null;
      this.panel1.Controls.Add(this.panel2);
      this.panel1.Controls.Add(this.cbModelLists);
      this.panel1.Controls.Add(this.lblPrompt2);
      this.panel1.Controls.Add(this.lblPrompt);
      this.panel1.Font = null;
      this.panel1.Name = "panel1";
      // 
      // panel2
      // 
      this.panel2.AccessibleDescription = null;
      this.panel2.AccessibleName = null;
      resources.ApplyResources(this.panel2, "panel2");
      this.panel2.BackgroundImage = null;
      this.panel2.Controls.Add(this.btnOk);
      this.panel2.Controls.Add(this.panel3);
      this.panel2.Controls.Add(this.btnCancel);
      this.panel2.Font = null;
      this.panel2.MaximumSize = new System.Drawing.Size(0, 28);
      this.panel2.MinimumSize = new System.Drawing.Size(0, 28);
      this.panel2.Name = "panel2";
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
      // panel3
      // 
      this.panel3.AccessibleDescription = null;
      this.panel3.AccessibleName = null;
      resources.ApplyResources(this.panel3, "panel3");
      this.panel3.BackgroundImage = null;
      this.panel3.Font = null;
      this.panel3.Name = "panel3";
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
      // lblPrompt2
      // 
      this.lblPrompt2.AccessibleDescription = null;
      this.lblPrompt2.AccessibleName = null;
      resources.ApplyResources(this.lblPrompt2, "lblPrompt2");
      this.lblPrompt2.Font = null;
      this.lblPrompt2.Name = "lblPrompt2";
      this.lblPrompt2.UseMnemonic = false;
      // 
      // ComponentPackageDialog
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.Controls.Add(this.panel1);
      this.Font = null;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "ComponentPackageDialog";
      this.panel1.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    public ComponentPackageDialog(EcatDbInterface db, Color backColor,
      Color windowBackColor, int userId, EcatUserControl ecatUc)
    {
      InitializeComponent();
      this.db = db;
      // Maps resource keys stored as names of built-in lists to display names.
      this.resourceManager = new DefaultingResourceManager(
            "TelveVo.EcatUi.DefaultModelListNames",
            Assembly.GetExecutingAssembly());
      BackColor = backColor;
      WindowBackColor = windowBackColor;
      // This is the user control's own dialog object, so the InitialDirectory set here also
      // affects later uses of it.
      this.saveFileDialog = ecatUc.SaveFileDialog;
      this.ecatUc = ecatUc;

      cbModelLists.BackColor = windowBackColor;

      PopulateModelListsDropDown();
    }

    private void PopulateModelListsDropDown()
    {
      lock (db)
      {
        // When the database is not initialized, the drop-down stays empty and OK does nothing,
        // because no item can be selected.
        if (db.IsInitialized)
        {
          DbDataReader reader =
                db.GetModelLists(db.GetUserId());

          int currentPid = Process.GetCurrentProcess().Id;

          if (reader != null)
          {
            while (reader.Read())
            {
              int id = (int)reader["id"];
              DefaultModelList defaultListId = DefaultModelList.NonDefault;
              bool UserOwned = true;
              string name;
              // There are three cases. With a null defaultListId, the row is a user list shown
              // under its stored name. With EcatPackage, the name has the form key_pid: the key is
              // localized and the row is kept only if pid equals this process id. Any other
              // default kind localizes the whole stored name. For example, with current pid 1234,
              // a name "Pkg_1234" is shown, "Pkg_999" is hidden, and "Pkg" with no underscore
              // stays hidden.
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
                      // If the suffix does not parse, pid remains -1, and the list stays hidden.
                      pid = int.Parse(split[1]);
                    }
                    catch (Exception e)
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
                ModelListValue mlv = new ModelListValue();
                mlv.Id = id;
                mlv.DefaultListId = defaultListId;
                mlv.SourcePath =
                  ecatUc.helpers.NullOrString(reader["sourcePath"]);
                cbModelLists.Items.Add(
                  new DdlValueItem<ModelListValue>(name, mlv));
              }
            }
            reader.Close();
          }
        }
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
      // The as-cast yields null when nothing is selected; in that case OK leaves the dialog open.
      DdlValueItem<ModelListValue> mlv =
        cbModelLists.SelectedItem as DdlValueItem<ModelListValue>;
      if (mlv != null)
      {
        string myLayoutsPath=null;
        try
        {
          lock (db)
          {
            // If resolution throws, the path stays null, and Directory.Exists(null) returns false,
            // so the save dialog keeps its previous initial directory.
            myLayoutsPath =
              ((ResolutionInterface)db).GetAbsoluteUrl("$My Layouts", "");
          }
        }
        catch(Exception ex)
        { 
        }
        if (System.IO.Directory.Exists(myLayoutsPath))
        {
          saveFileDialog.InitialDirectory = myLayoutsPath;
        }
        // Cancelling the file dialog keeps this dialog open, so the user can pick again.
        if (saveFileDialog.ShowDialog() == DialogResult.OK)
        {
          string fileName = saveFileDialog.FileName;
          ecatUc.CreateComponentPackageFromModelList(
            fileName, mlv.Value.Id, mlv.Value.DefaultListId, mlv.Value.SourcePath);
          this.DialogResult = DialogResult.OK;
          this.Close();
        }
      }
    }
  }
}
