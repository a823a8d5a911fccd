using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EcatHost;
using TelveVo.ModelDb.TypeLib;
using Xunit;

namespace EcatHost.Tests
{
    /// <summary>
    /// Starts the example's window under Xvfb with the real control, database and indexer, on a
    /// folder with one model, and finds the model in the list after typing a search.
    /// </summary>
    public class HostFormTests
    {
        [Fact]
        public void TheIndexedModelIsListedAfterASearch()
        {
            string root = Path.Combine(Path.GetTempPath(), "ecathost-" + Guid.NewGuid().ToString("N"));
            string models = Path.Combine(root, "models");
            Directory.CreateDirectory(models);
            // This process's own registry and user folders; a version of its own keeps the
            // public data folder, the mutex and the IPC channels apart from other tests.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            ProductVersion version = new ProductVersion(3, 93, 0, "2010", "TelveVo", "English", "unassigned");
            string publicFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelveVo", version.InternalVersion);
            DeleteFolder(publicFolder);
            WriteModel(Path.Combine(models, "Gizmo.vcm"), "Flux Gizmo");

            HostForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(delegate ()
            {
                form = new HostForm(version);
                form.Shown += delegate { shown.Set(); };
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            try
            {
                InstallerValues.Write(version, AppDomain.CurrentDomain.BaseDirectory, models);
                Assert.True(Directory.Exists(Path.Combine(root, "registry", "LocalMachine", "software", "telvevo", "3.93")));
                ui.Start();
                Assert.True(shown.WaitOne(60000), "the window did not open");
                // Halfway through typing "flux and gizmo" the filter can't be parsed and the search
                // gives no table; the searches after it still run.
                form.Invoke(new Action(delegate { TypeSearch(form, "flux and"); }));
                Thread.Sleep(2000);
                string found = null;
                for (int i = 0; i < 60 && found == null; i++)
                {
                    form.Invoke(new Action(delegate { TypeSearch(form, "flux"); }));
                    Thread.Sleep(2000);
                    form.Invoke(new Action(delegate { found = FindInList(form, "Flux Gizmo"); }));
                }
                Assert.Equal("Flux Gizmo", found);
            }
            finally
            {
                if (form != null)
                {
                    form.Invoke(new Action(form.Close));
                }
                if (ui.IsAlive)
                {
                    ui.Join(30000);
                }
                DeleteFolder(publicFolder);
                DeleteFolder(root);
            }
        }

        /// <summary>Types into the search box as a user does: the search starts on the key's release.</summary>
        private static void TypeSearch(Form form, string text)
        {
            TextBox box = (TextBox)form.Controls.Find("tbxSearch", true)[0];
            box.Text = text;
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { new KeyEventArgs(Keys.X) });
        }

        private static string FindInList(Form form, string name)
        {
            ListView list = (ListView)form.Controls.Find("lvModels", true)[0];
            int count = list.VirtualMode ? list.VirtualListSize : list.Items.Count;
            for (int i = 0; i < count; i++)
            {
                if (list.Items[i].Text == name)
                {
                    return name;
                }
            }
            return null;
        }

        /// <summary>A component model: a zip with component.dat and its 2x2 Targa icon.</summary>
        private static void WriteModel(string path, string name)
        {
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                string dat = "name \"" + name + "\"\nvcid \"" + Guid.NewGuid() + "\"\nrevision \"1\"\nicon \"icon.tga\"\n";
                using (Stream s = zip.CreateEntry("component.dat").Open())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(dat);
                    s.Write(bytes, 0, bytes.Length);
                }
                using (Stream s = zip.CreateEntry("icon.tga").Open())
                {
                    byte[] tga = new byte[18 + 2 * 2 * 3];
                    tga[2] = 2;
                    tga[12] = 2;
                    tga[14] = 2;
                    tga[16] = 24;
                    s.Write(tga, 0, tga.Length);
                }
            }
        }

        private static void DeleteFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException) { }
        }
    }
}
