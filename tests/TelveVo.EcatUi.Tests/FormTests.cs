/*
 * Tests smaller pieces of the control library one by one: selection order in ListViewEx, the OK
 * step of the model-list dialog, validation in the web-site form, reading saved view state back
 * through the control's private binder, and the data a drag of models carries. Database calls go
 * to a Fake of EcatDbInterface and are then checked. Private handlers and fields are reached with
 * Priv.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using TelveVo.Validation;
using Xunit;

namespace TelveVo.EcatUi.Tests
{
    public class FormTests
    {
        [Fact]
        public void ListViewExHandsOutTheSelectedItemsInOrder()
        {
            using (ListViewEx.ListViewEx list = new ListViewEx.ListViewEx())
            {
                list.Items.AddRange(new[] { new ListViewItem("a"), new ListViewItem("b"), new ListViewItem("c") });
                // Reading Handle creates the native list before any item is selected.
                IntPtr handle = list.Handle;
                Assert.Empty(list.GetSelectedItems());
                Assert.Null(list.GetSelectedItem());
                list.Items[2].Selected = true;
                list.Items[0].Selected = true;
                // Items selected as c then a come back as a, c, in list order rather than
                // selection order, and GetSelectedItem gives the first of them.
                Assert.Equal(new[] { "a", "c" }, Texts(list.GetSelectedItems()));
                Assert.Equal("a", list.GetSelectedItem().Text);
                list.SelectAll();
                Assert.Equal(new[] { "a", "b", "c" }, Texts(list.GetSelectedItems()));
            }
        }

        /// <summary>
        /// Collects each item's Text in the collection's order so the tests can compare plain
        /// strings.
        /// </summary>
        static List<string> Texts(System.Collections.ICollection items)
        {
            List<string> texts = new List<string>();
            foreach (ListViewItem item in items) texts.Add(item.Text);
            return texts;
        }

        [Fact]
        public void ANewModelListIsCreatedForTheUserOnOk()
        {
            Fake<EcatDbInterface> db = new Fake<EcatDbInterface>();
            db.Answers["AddNewModelList"] = a => 12;
            using (ModelListDialog dialog = new ModelListDialog(db.Object, Color.Gray, Color.White, 3))
            {
                // The spaces around the name must be trimmed before the name reaches
                // AddNewModelList and ListName.
                dialog.Controls["tbxName"].Text = "  Welding cells ";
                // The OK handler is called directly; it must pass the trimmed name and the third
                // constructor argument, 3, to the database.
                Priv.Call(dialog, "btnOk_Click", dialog, EventArgs.Empty);
                Assert.Equal(new object[] { "Welding cells", 3 }, db.LastCall("AddNewModelList"));
                Assert.Equal("Welding cells", dialog.ListName);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void AWebSiteNeedsANewNameAndAUrl()
        {
            // One existing site named "Vendor" is served through GetWebSites, so a new site with
            // that name must fail validation.
            DataTable sites = new DataTable();
            sites.Columns.Add("name", typeof(string));
            sites.Rows.Add("Vendor");
            Fake<EcatDbInterface> db = new Fake<EcatDbInterface>();
            db.Answers["GetWebSites"] = a => sites.CreateDataReader();
            using (EcatUserControl control = new EcatUserControl())
            {
                Priv.Set(control, "db", db.Object);
                control.helpers = new TelveVo.ModelDb.Helpers();
                using (AddWebSiteForm form = new AddWebSiteForm(control, Color.Gray, Color.White))
                {
                    form.NameOfTheWebPage = "Catalogue";
                    // Spaces around the URL still leave the form valid.
                    form.UrlOfTheWebPage = " http://www.example.com/catalogue ";
                    Assert.True(BaseValidator.FormIsValid(form));
                    // A blank name, the taken name "Vendor" and the bare word "catalogue" as URL
                    // must each make FormIsValid false.
                    form.NameOfTheWebPage = " ";
                    Assert.False(BaseValidator.FormIsValid(form));
                    form.NameOfTheWebPage = "Vendor";
                    Assert.False(BaseValidator.FormIsValid(form));
                    form.NameOfTheWebPage = "Catalogue";
                    form.UrlOfTheWebPage = "catalogue";
                    Assert.False(BaseValidator.FormIsValid(form));
                }
            }
        }

        [Fact]
        public void TheViewStateReadsBackOnlyItsOwnTypes()
        {
            // The binder is a private nested type of EcatUserControl, found by name and built
            // through its parameterless constructor.
            Type binderType = typeof(EcatUserControl).GetNestedType("ViewStateBinder", System.Reflection.BindingFlags.NonPublic);
            EcatViewState state = new EcatViewState();
            state.Filter = "robot";
            state.ModelView = View.Details;
            state.OpenNodes = new List<string> { "$Components/Welding" };
            state.columnDisplayIndices = new List<int> { 0, 2, 1 };
            state.clearFilterOnFolderChange = true;
            MemoryStream stream = new MemoryStream();
            // Writing uses a formatter with no binder; only reading goes through ViewStateBinder.
            new BinaryFormatter().Serialize(stream, state);
            stream.Position = 0;
            BinaryFormatter reader = new BinaryFormatter();
            reader.Binder = (SerializationBinder)Activator.CreateInstance(binderType);
            EcatViewState read = (EcatViewState)reader.Deserialize(stream);
            Assert.Equal("robot", read.Filter);
            Assert.Equal(View.Details, read.ModelView);
            Assert.Equal(state.OpenNodes, read.OpenNodes);
            Assert.Equal(state.columnDisplayIndices, read.columnDisplayIndices);
            Assert.True(read.clearFilterOnFolderChange);

            stream = new MemoryStream();
            // A Hashtable is not among the types the binder allows, so Deserialize must throw
            // SerializationException instead of building it.
            new BinaryFormatter().Serialize(stream, new System.Collections.Hashtable());
            stream.Position = 0;
            Assert.Throws<SerializationException>(() => reader.Deserialize(stream));
        }

        [Fact]
        public void DraggedModelsCarryTheirIdsUrlsAndAShortcut()
        {
            // The first two arguments are the URL and name of the model the shortcut points at;
            // the last two are the ids and URLs of all dragged models.
            DataObject data = DragDropHelper.GetModelDataObject("file:///m/arm.vcm", "Arm", new List<int> { 7, 8 }, new[] { "file:///m/arm.vcm", "file:///m/base.vcm" });
            Assert.Equal(new List<int> { 7, 8 }, data.GetData("VcSimModelIds"));
            Assert.Equal(new[] { "file:///m/arm.vcm", "file:///m/base.vcm" }, data.GetData("VcSimModelUrls"));
            // The URL is written in the default encoding and ends with one NUL character.
            Assert.Equal("file:///m/arm.vcm\0", Encoding.Default.GetString(((MemoryStream)data.GetData("UniformResourceLocator")).ToArray()));
            byte[] descriptor = ((MemoryStream)data.GetData("FileGroupDescriptor")).ToArray();
            // The shortcut's file name is the model name plus ".url", read 76 bytes into the
            // descriptor.
            Assert.Equal("Arm.url", Encoding.Default.GetString(descriptor, 76, 7));
            Assert.Contains("URL=file:///m/arm.vcm", Encoding.Default.GetString(((MemoryStream)data.GetData("FileContents")).ToArray()));

            // With a null URL and name, no UniformResourceLocator entry is added.
            data = DragDropHelper.GetModelDataObject(null, null, new List<int> { 7 }, new[] { "file:///m/arm.vcm" });
            Assert.False(data.GetDataPresent("UniformResourceLocator"));
        }
    }
}
