using System;
using System.Drawing;
using System.Windows.Forms;
using TelveVo.EcatUi;
using TelveVo.EcatUi.Events;
using TelveVo.ModelDb.TypeLib;
using TelveVo.WatcherComServer;

namespace EcatHost
{
    /// <summary>
    /// The host's part: the eCat control docked in the window, the host's listener, its settings,
    /// the product version once the window is shown, and the indexer started for the same version
    /// and shut down on close. What the control asks of the host is shown in the status line and
    /// on standard output. The host's model context commands stand for its layout: they call the
    /// control back as a host does when components are added to or removed from its layout.
    /// </summary>
    public class HostForm : Form, EcatUserControlListener
    {
        private const string AddToLayout = "Add to layout";
        private const string RemoveFromLayout = "Remove from layout";
        private const string ReplaceLayout = "Replace layout";
        private const string NewList = "New list";

        private readonly ProductVersion version;
        private readonly EcatUserControl ecat = new EcatUserControl();
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
        private readonly WatcherComServer watcher = new WatcherComServer();

        public HostForm(ProductVersion version)
        {
            this.version = version;
            Text = "eCat host";
            Size = new Size(1000, 750);
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(status);
            ecat.Dock = DockStyle.Fill;
            Controls.Add(ecat);
            Controls.Add(statusStrip);

            ecat.Settings = new string[,] {
                { "Color1", ColorTranslator.ToWin32(SystemColors.Control).ToString() },
                { "Color5", ColorTranslator.ToWin32(SystemColors.Window).ToString() },
                { "SendProductKeyWhenNavigating", "false" } };
            ecat.SetListener(this);

            Shown += HostForm_Shown;
            FormClosed += delegate { watcher.ShutDown(); };
        }

        /// <summary>
        /// The indexer starts first, so that the control finds it when the version is set.
        /// </summary>
        private void HostForm_Shown(object sender, EventArgs e)
        {
            watcher.Start(version);
            ecat.MainApplicationProductVersion = version;
            foreach (string command in new string[] { AddToLayout, RemoveFromLayout, ReplaceLayout, NewList })
            {
                ecat.AddModelContextCommand(command);
            }
        }

        private void Report(string text)
        {
            Console.WriteLine(text);
            if (InvokeRequired)
            {
                BeginInvoke(new Action(delegate { status.Text = text; }));
            }
            else
            {
                status.Text = text;
            }
        }

        public void SimulationModelLoad(object sender, SimulationModelLoadEventArgs e)
        {
            Report("SimulationModelLoad: " + string.Join(", ", e.Uris ?? new string[0]));
        }

        public void CreateComponentPackage(object sender, ref CreateComponentPackageEventArgs e)
        {
            Report("CreateComponentPackage: " + e.TargetUri + " <- " + string.Join(", ", e.ComponentURIList ?? new string[0]));
        }

        public void InstallComponentPackage(object sender, ref InstallComponentPackageEventArgs e)
        {
            Report("InstallComponentPackage: " + e.Uri);
        }

        public void ModifyAttribute(object sender, ModifyAttributeEventArgs e)
        {
            string changes = "";
            for (int i = 0; e.AttributeNames != null && i < e.AttributeNames.Length; i++)
            {
                changes += " " + e.AttributeNames[i] + "=" + e.AttributeValues[i];
            }
            Report("ModifyAttribute: " + e.Uri + changes);
        }

        public void SetProgressBar(object sender, SetProgressBarEventArgs e)
        {
            Report("SetProgressBar: " + e.Value.ToString("0.00") + " " + e.Message);
        }

        public void RunModelContextCommand(object sender, RunModelContextCommandEventArgs e)
        {
            Report("RunModelContextCommand: " + e.CommandName + " " + e.ModelUri + " " + e.ModelVcid);
            switch (e.CommandName)
            {
                case AddToLayout:
                    ecat.AddComponentToCurrentlyOpenLayout(e.ModelVcid);
                    break;
                case RemoveFromLayout:
                    ecat.RemoveComponentFromCurrentlyOpenLayout(e.ModelVcid);
                    break;
                case ReplaceLayout:
                    ecat.ReplaceCurrentlyOpenComponents(new string[] { e.ModelVcid });
                    break;
                case NewList:
                    ecat.CreateModelList("Host list", new string[] { e.ModelUri });
                    ecat.RefreshEcatTree();
                    break;
            }
        }
    }
}
