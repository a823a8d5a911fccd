/*
 * A topmost, centred wait window with no control box. Its zero client height leaves only the title
 * bar, with the wait message, visible.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi
{
    public class Updating : Form
    {

        private System.Windows.Forms.Timer timerUpdate = new System.Windows.Forms.Timer();

        private IContainer components;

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

        public Updating()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            //Updating
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        this.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
                        this.ClientSize = new System.Drawing.Size(284, 0);
                        this.ControlBox = false;
                        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                        this.Name = "Updating";
                        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                        this.Text = "Please wait, update takes few seconds";
                        this.TopMost = true;

                        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Updating_FormClosing);

                        this.ResumeLayout(false);

        }

        private void Updating_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
    }

}
