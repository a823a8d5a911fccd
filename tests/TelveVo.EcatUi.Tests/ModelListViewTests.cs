/*
 * Feeds ModelListView a DataTable shaped like a model search result and checks the virtual list it
 * builds: column headers, items, tooltips and sorting by column click. Models builds such tables
 * and is also used by ControlTests. NewList wires a list to a control and a fake database.
 */
using System;
using System.Data;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using Xunit;

namespace TelveVo.EcatUi.Tests
{
    public class ModelListViewTests
    {
        internal static DataTable Models(params object[][] rows)
        {
            DataTable t = new DataTable();
            // Columns starting with "_" are typed int and the rest string; every name carries the
            // "_0_" suffix a search result uses.
            foreach (string c in new[] { "Name_0_", "_Id_0_", "_CategoryId_0_", "File Name_0_", "Description_0_", "Type_0_",
                "Industry_0_", "Manufacturer_0_", "Max Payload_0_", "Author Company_0_", "Revision_0_", "Url_0_" })
                t.Columns.Add(c, c.StartsWith("_") ? typeof(int) : typeof(string));
            foreach (object[] r in rows)
                t.Rows.Add(r[0], r[1], (int)CategoryId.Component, r[0] + ".vcm", "", "Robot", "", "Acme", r[2], "", "1", "file:///m/" + r[0] + ".vcm");
            return t;
        }

        internal static ModelListView NewList(EcatUserControl control, Fake<EcatDbInterface> db)
        {
            Priv.Set(control, "db", db.Object);
            control.helpers = new TelveVo.ModelDb.Helpers();
            ModelListView list = new ModelListView();
            list.Init(control, db.Object, new ContextMenuStrip(), new TextBox());
            return list;
        }

        [Fact]
        public void SearchResultsBecomeVirtualItemsUnderTheirColumnsAndSortNumerically()
        {
            using (EcatUserControl control = new EcatUserControl())
            {
                ModelListView list = NewList(control, new Fake<EcatDbInterface>());
                list.UpdateListView(Models(new object[] { "Gripper", 7, "10" }, new object[] { "arm", 8, "9" }, new object[] { "Base", 9, "" }));

                // The shown headers leave out the "_" columns and drop the "_0_" suffix.
                Assert.Equal(3, list.VirtualListSize);
                Assert.Equal(new[] { "Name", "File Name", "Description", "Type", "Industry", "Manufacturer", "Max Payload", "Author Company", "Revision", "Url" },
                    Headers(list));
                ModelListViewItem first = (ModelListViewItem)list.Items[0];
                Assert.Equal(7, first.Id);
                Assert.Equal("Gripper.vcm", first.FileName);
                Assert.Contains("Max Payload: 10", first.ToolTipText);

                // Max Payload column: ascending puts 9 before 10 (numbers), the empty value first.
                int payload = 6;
                // Column 6 is Max Payload. The first click sorts ascending: "" (Base, id 9), 9
                // (arm, id 8), then 10 (Gripper, id 7). The second click reverses the order.
                Priv.Call(list, "lvModels_ColumnClick", list, new ColumnClickEventArgs(payload));
                Assert.Equal(new[] { 9, 8, 7 }, Ids(list));
                Priv.Call(list, "lvModels_ColumnClick", list, new ColumnClickEventArgs(payload));
                Assert.Equal(new[] { 7, 8, 9 }, Ids(list));
                // After sorting, RealIndex still points to the source row: Base, shown at position
                // 2, is row 2 of the table.
                Assert.Equal(2, ((ModelListViewItem)list.Items[2]).RealIndex);
            }
        }

        static string[] Headers(ListView list)
        {
            string[] names = new string[list.Columns.Count];
            for (int i = 0; i < names.Length; i++) names[i] = list.Columns[i].Text;
            return names;
        }

        /// <summary>
        /// Reads the id of each virtual item in display order.
        /// </summary>
        static int[] Ids(ListView list)
        {
            int[] ids = new int[list.VirtualListSize];
            for (int i = 0; i < ids.Length; i++) ids[i] = ((ModelListViewItem)list.Items[i]).Id;
            return ids;
        }
    }
}
