/*
 * Shows a small dialog that collects a web site name and URL and closes with OK only when both
 * pass validation. The constructor builds the controls and applies the caller's colours. It then
 * attaches a combined validator to the name box, which checks for an empty name and for a name
 * already among the stored web sites, and a custom validator to the URL box. Pressing OK, or Enter
 * in either box, runs the form-wide validation. The caller reads the entered values back through
 * the two text properties and can reset them with Clear.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using TelveVo.Validation;
using System.Data.Common;

namespace TelveVo.EcatUi
{
  public class AddWebSiteForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblNameText;
    private System.Windows.Forms.TextBox tbxName;
    private System.Windows.Forms.Label lblUrlText;
    private System.Windows.Forms.TextBox tbxUrl;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    /// <summary>
    /// Groups two checks on the name box: a required-field check and a check for conflicts with
    /// stored web site names.
    /// </summary>
    private ComboValidator nameValidator;
    private CustomValidator urlValidator;
    private EcatUserControl ecatUc;

    #region Windows Form Designer generated code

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

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddWebSiteForm));
      this.lblNameText = new System.Windows.Forms.Label();
      this.tbxName = new System.Windows.Forms.TextBox();
      this.lblUrlText = new System.Windows.Forms.Label();
      this.tbxUrl = new System.Windows.Forms.TextBox();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblNameText
      // 
      this.lblNameText.AccessibleDescription = null;
      this.lblNameText.AccessibleName = null;
      resources.ApplyResources(this.lblNameText, "lblNameText");
      this.lblNameText.Font = null;
      this.lblNameText.Name = "lblNameText";
      // 
      // tbxName
      // 
      this.tbxName.AccessibleDescription = null;
      this.tbxName.AccessibleName = null;
      resources.ApplyResources(this.tbxName, "tbxName");
      this.tbxName.BackgroundImage = null;
      this.tbxName.Font = null;
      this.tbxName.Name = "tbxName";
      this.tbxName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbxName_KeyUp);
      // 
      // lblUrlText
      // 
      this.lblUrlText.AccessibleDescription = null;
      this.lblUrlText.AccessibleName = null;
      resources.ApplyResources(this.lblUrlText, "lblUrlText");
      this.lblUrlText.Font = null;
      this.lblUrlText.Name = "lblUrlText";
      // 
      // tbxUrl
      // 
      this.tbxUrl.AccessibleDescription = null;
      this.tbxUrl.AccessibleName = null;
      resources.ApplyResources(this.tbxUrl, "tbxUrl");
      this.tbxUrl.BackgroundImage = null;
      this.tbxUrl.Font = null;
      this.tbxUrl.Name = "tbxUrl";
      this.tbxUrl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbxUrl_KeyUp);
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
      // AddWebSiteForm
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOk);
      this.Controls.Add(this.tbxUrl);
      this.Controls.Add(this.lblUrlText);
      this.Controls.Add(this.tbxName);
      this.Controls.Add(this.lblNameText);
      this.Font = null;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "AddWebSiteForm";
      this.Load += new System.EventHandler(this.AddWebSiteForm_Load);
      this.Shown += new System.EventHandler(this.AddWebSiteForm_Shown);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    public AddWebSiteForm(EcatUserControl ecatUc, Color backgroundColor, Color windowBackColor)
    {
      InitializeComponent();
      this.ecatUc = ecatUc;
      this.BackColor = backgroundColor;
      tbxName.BackColor = windowBackColor;
      tbxUrl.BackColor = windowBackColor;
      // Validators must be created after InitializeComponent, because they reference the text
      // boxes, which are null until then.
      CreateValidators();
    }    
    private void CreateValidators()
    {
      nameValidator = new ComboValidator();
      nameValidator.ControlToValidate = tbxName;
      RequiredFieldValidator nameEmptyValidator = new RequiredFieldValidator();
      nameEmptyValidator.ErrorMessage = EcatUc.ErrorNameEmpty;
      // The empty-name check is added before the conflict check.
      nameValidator.AddValidator(nameEmptyValidator);
      CustomValidator nameConflictValidator = new CustomValidator();
      nameConflictValidator.ErrorMessage = EcatUc.ErrorWebNameConflict;
      nameConflictValidator.Validating +=
        new CustomValidator.ValidatingEventHandler(nameValidator_Validating);
      nameValidator.AddValidator(nameConflictValidator);
      urlValidator = new CustomValidator();
      urlValidator.ControlToValidate = tbxUrl;
      urlValidator.ErrorMessage = EcatUc.ErrorUrlInvalid;
      urlValidator.Validating +=
        new CustomValidator.ValidatingEventHandler(urlValidator_Validating);
    }
    void urlValidator_Validating(object sender, CustomValidator.ValidatingCancelEventArgs e)
    {
      // The text is trimmed before IsUrl runs, so a value with surrounding spaces is judged
      // without them.
      e.Valid = ecatUc.helpers.IsUrl(e.ControlToValidate.Text.Trim());
    }
    void nameValidator_Validating(object sender, CustomValidator.ValidatingCancelEventArgs e)
    {
      // Every stored name is loaded into a dictionary that serves as a set, and duplicate stored
      // names simply overwrite the same key. Lookup uses the default case-sensitive comparer, so
      // "Home" and "home" count as different names. Only the typed name is trimmed; stored names
      // are compared exactly as read.
      Dictionary<string, bool> webnames = new Dictionary<string, bool>();
      DbDataReader reader =
        ecatUc.Db.GetWebSites();

      while(reader.Read())
      {
        webnames[(string)reader["name"]] = true;
      }
      // The reader is closed before the lookup, once all names have been collected.
      reader.Close();

      if (webnames.ContainsKey(e.ControlToValidate.Text.Trim()))
      {
        e.Valid = false;
      }
      else
      {
        e.Valid = true;
      }
    }
    /// <summary>
    /// Returns the raw text, untrimmed, even though validation compared a trimmed copy.
    /// </summary>
    public string NameOfTheWebPage
    {
      get
      {
        return tbxName.Text;
      }
      set
      {
        tbxName.Text = value;
      }
    }

    public string UrlOfTheWebPage
    {
      get
      {
        return tbxUrl.Text;
      }
      set
      {
        tbxUrl.Text = value;
      }
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
      // When any validator on the form fails, the dialog stays open and no DialogResult is set.
      if (BaseValidator.FormIsValid(this))
      {
        DialogResult = System.Windows.Forms.DialogResult.OK;
        this.Close();
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.Close();
    }

    public void Clear()
    {
      tbxName.Text = "";
      tbxUrl.Text = "";
    }

    private void tbxUrl_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        // Enter acts like the OK button, which ignores its arguments, so passing null here is
        // harmless.
        btnOk_Click(this, null);
      }
    }

    private void tbxName_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        btnOk_Click(this, null);
      }
    }
    private void AddWebSiteForm_Load(object sender, EventArgs e)
    {

    }

    private void AddWebSiteForm_Shown(object sender, EventArgs e)
    {
      // Focus is set in Shown rather than Load because a control can take focus only once the form
      // is visible.
      tbxName.Focus();      
    }
  }
}
