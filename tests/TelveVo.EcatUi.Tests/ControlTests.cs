/*
 * Builds EcatUserControl directly and swaps its database and host listener for Fake objects,
 * setting private fields through Priv. Each test drives one path: the designer resources, progress
 * reporting, a model context command, or packaging a remote library. It then reads the calls the
 * fakes recorded to see what the control sent out. Parallel runs are turned off for the whole
 * assembly because ProgressContext.Provider is static, and one test sets and clears it.
 */
using System.Data;
using System.Windows.Forms;
using TelveVo.EcatUi.Events;
using TelveVo.ModelDb.TypeLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveVo.EcatUi.Tests
{
    public class ControlTests
    {
        [Fact]
        public void TheControlIsBuiltFromResourcesThatKeepTheTextsTheCodeMatches()
        {
            using (EcatUserControl control = new EcatUserControl())
            {
                // The view menu of the model menu is matched by text against the view-as menu.
                ToolStripMenuItem view = (ToolStripMenuItem)((ContextMenuStrip)Priv.Get(control, "cmModels")).Items["viewToolStripMenuItem"];
                // Items 0 to 3 must carry the EcatUc texts for small icons, large icons, list and
                // details in exactly this order, so renaming or reordering an entry in the
                // designer fails this check.
                Assert.Equal(new[] { EcatUc.MenuItemSmallIcons, EcatUc.MenuItemLargeIcons, EcatUc.MenuItemList, EcatUc.MenuItemDetails },
                    new[] { view.DropDownItems[0].Text, view.DropDownItems[1].Text, view.DropDownItems[2].Text, view.DropDownItems[3].Text });
                // The saved tree state cuts 15 characters off the filter header to get the node text.
                Assert.Equal("Layouts", string.Format(EcatUc.HeaderFilterFolder, "Layouts").Remove(0, 15));
                // The root label resource must stay the exact text "Local File System"; a changed
                // resource fails here.
                Assert.Equal("Local File System", EcatUc.LabelRootLocal);
                // A freshly built control starts with the web browser group hidden.
                Assert.False(((Control)Priv.Get(control, "gbWebBrowser")).Visible);
            }
        }

        [Fact]
        public void ProgressOfLongWorkReachesTheHostListener()
        {
            // The fake records every listener call, so LastCall("SetProgressBar") gives the most
            // recent one; index 1 of its arguments is the event args.
            Fake<EcatUserControlListener> listener = new Fake<EcatUserControlListener>();
            using (EcatUserControl control = new EcatUserControl())
            {
                control.SetListener(listener.Object);
                // Clearing the static provider in finally keeps a failed assertion from leaving
                // this disposed control as the provider seen by later tests.
                ProgressContext.Provider = control;
                try
                {
                    ProgressContext progress = new ProgressContext();
                    // The fraction 0.5 and the message are expected to reach the listener
                    // unchanged inside a SetProgressBarEventArgs.
                    progress.Set(0.5, "Searching models");
                    SetProgressBarEventArgs set = (SetProgressBarEventArgs)listener.LastCall("SetProgressBar")[1];
                    Assert.Equal(0.5, set.Value);
                    Assert.Equal("Searching models", set.Message);
                    // After Finish, the latest SetProgressBar the listener received carries the
                    // value 0.0.
                    progress.Finish();
                    Assert.Equal(0.0, ((SetProgressBarEventArgs)listener.LastCall("SetProgressBar")[1]).Value);
                }
                finally
                {
                    ProgressContext.Provider = null;
                }
            }
        }

        [Fact]
        public void AnAddedModelContextCommandRunsForTheSelectedModel()
        {
            Fake<EcatDbInterface> db = new Fake<EcatDbInterface>();
            // Only two database calls are answered: GetModelUrl gives the URL and GetModel a
            // one-row table whose vcid column becomes the command's ModelVcid.
            db.Answers["GetModelUrl"] = a => "file:///m/Gripper.vcm";
            db.Answers["GetModel"] = a =>
            {
                DataTable t = new DataTable();
                t.Columns.Add("vcid", typeof(string));
                t.Rows.Add("6f0c-vcid");
                return t;
            };
            Fake<EcatUserControlListener> listener = new Fake<EcatUserControlListener>();
            using (EcatUserControl control = new EcatUserControl())
            {
                ContextMenuStrip cmModels = (ContextMenuStrip)Priv.Get(control, "cmModels");
                Priv.Set(control, "db", db.Object);
                // The control is assembled by hand: db through reflection, helpers directly, and
                // the list initialised with the control's own cmModels, so the added command lands
                // in the menu the list uses.
                control.helpers = new TelveVo.ModelDb.Helpers();
                ModelListView list = (ModelListView)Priv.Get(control, "lvModels");
                list.Init(control, db.Object, cmModels, new TextBox());
                // Each row is name, id and max payload, so Gripper at index 0 has id 7, which
                // GetModel must later receive.
                list.UpdateListView(ModelListViewTests.Models(new object[] { "Gripper", 7, "10" }, new object[] { "Arm", 8, "9" }));
                System.IntPtr handle = control.Handle; // Mono selects virtual items only with a handle
                list.SelectedIndices.Add(0);
                control.SetListener(listener.Object);

                // Adding the same name twice leaves the menu at 8 items; PerformClick on the entry
                // found by the key "Weld" raises the command as a user click would.
                control.AddModelContextCommand("Weld");
                control.AddModelContextCommand("Weld");
                Assert.Equal(8, cmModels.Items.Count);
                cmModels.Items["Weld"].PerformClick();

                // The listener gets the command name, the URL answered by GetModelUrl and the vcid
                // from the GetModel table.
                RunModelContextCommandEventArgs run = (RunModelContextCommandEventArgs)listener.LastCall("RunModelContextCommand")[1];
                Assert.Equal("Weld", run.CommandName);
                Assert.Equal("file:///m/Gripper.vcm", run.ModelUri);
                Assert.Equal("6f0c-vcid", run.ModelVcid);
                // GetModel's first argument is the id of the selected model, 7 for Gripper.
                Assert.Equal(7, (int)db.LastCall("GetModel")[0]);

                // A null name is expected to take the menu from 8 items down to 7.
                control.AddModelContextCommand(null);
                Assert.Equal(7, cmModels.Items.Count);
            }
        }

        [Fact]
        public void APackageOfARemoteLibraryKeepsThePathsBelowTheLibrary()
        {
            // Of the three URLs under one library folder, only the two .vcm files are expected in
            // the package; the .txt entry is dropped.
            DataTable models = new DataTable();
            models.Columns.Add("Url_0_", typeof(string));
            foreach (string url in new[] { "http://h/lib/arm.vcm", "http://h/lib/cells/axis%202.vcm", "http://h/lib/notes.txt" })
                models.Rows.Add(url);
            Fake<EcatDbInterface> db = new Fake<EcatDbInterface>();
            db.Answers["GetModelsReader"] = a => models.CreateDataReader();
            Fake<EcatUserControlListener> listener = new Fake<EcatUserControlListener>();
            // The args are cast, changed and stored back into a[1] because Fake returns the args
            // array as the call's out arguments; that is how Succeeded reaches the control when
            // the argument is passed by reference.
            listener.Answers["CreateComponentPackage"] = a =>
            {
                CreateComponentPackageEventArgs e = (CreateComponentPackageEventArgs)a[1];
                e.Succeeded = true;
                a[1] = e;
                return null;
            };
            using (EcatUserControl control = new EcatUserControl())
            {
                Priv.Set(control, "db", db.Object);
                control.helpers = new TelveVo.ModelDb.Helpers();
                control.SetListener(listener.Object);

                // The 4 is expected to pass through unchanged as the tenth argument, index 9, of
                // GetModelsReader.
                control.CreateComponentPackageFromRemoteDirectory("/tmp/lib.vcp", 4);

                Assert.Equal(4, (int)db.LastCall("GetModelsReader")[9]);
                CreateComponentPackageEventArgs package = (CreateComponentPackageEventArgs)listener.LastCall("CreateComponentPackage")[1];
                Assert.Equal(new[] { "http://h/lib/arm.vcm", "http://h/lib/cells/axis%202.vcm" }, package.ComponentURIList);
                Assert.Equal(new[] { "arm.vcm", "cells/axis 2.vcm" }, package.TargetPathList);
            }
        }
    }
}
