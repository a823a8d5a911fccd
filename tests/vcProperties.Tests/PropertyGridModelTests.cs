/*
 * Exercises the property grid's view models against an in-process PropertyList host.
 * TopLevelPropertyListModel, built on the current thread's Dispatcher, turns the host list into
 * child models and a flat Rows sequence whose RowIndex values must match their positions. The
 * tests check that a property's type and hints choose its editor model, that edits write to the
 * host, that host changes raise PropertyChanged on the rows, and that changes made on other
 * threads wait for the dispatcher. They also check that deleting, moving and expanding keep Rows
 * and RowIndex consistent, and that CompositePropertyList builds prefixed tabs that follow the
 * host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using vcCOM;
using vcCOM.Host;
using Xunit;

namespace TelveVo.Radical.Properties.Tests
{
    public class PropertyGridModelTests
    {
        static TopLevelPropertyListModel Show(PropertyList list)
        {
            // Built on the calling thread's Dispatcher, so notifications queued from other threads
            // run only when this thread pumps it.
            return new TopLevelPropertyListModel(Dispatcher.CurrentDispatcher, list, true, true);
        }

        static string[] RowNames(TopLevelPropertyListModel top)
        {
            // Property rows give their Name; other rows, such as the add-property row, give their
            // type name, so both kinds can be compared in one array.
            return top.Rows.Select(r => r is SimpleViewModel ? ((SimpleViewModel)r).Name : r.GetType().Name).ToArray();
        }

        [Fact]
        public void RowsFollowDisplayOrderAndKeepHostOrderAmongEquals()
        {
            var list = new PropertyList();
            // A, D and E have no DisplayOrder, C has 1 and B has 2; the expected order keeps
            // unhinted properties first in creation order, then the hinted ones in ascending
            // order.
            list.createProperty("A", 1);
            ((vcCOMgui.IvcGuiProperty)list.createPropertyOfType("Real", "B", 2.0)).SetHint("DisplayOrder", 2);
            ((vcCOMgui.IvcGuiProperty)list.createPropertyOfType("Real", "C", 3.0)).SetHint("DisplayOrder", 1);
            list.createProperty("D", "d");
            list.createProperty("E", true);

            var top = Show(list);

            Assert.Equal(new[] { "A", "D", "E", "C", "B" }, RowNames(top));
            // Each row's RowIndex must equal its position, 0 to 4.
            Assert.Equal(Enumerable.Range(0, 5), top.Rows.Select(r => r.RowIndex));
        }

        [Fact]
        public void EachPropertyTypeGetsItsEditorModel()
        {
            var list = new PropertyList();
            list.createPropertyOfType("Boolean", "bool", false);
            list.createPropertyOfType("Vector", "vector", new double[] { 1, 2, 3, 0 });
            ((vcCOMgui.IvcGuiProperty)list.createPropertyOfType("Vector", "colour", new double[] { 1, 0, 0, 1 })).SetHint("Subtype", "rgbaValue");
            list.createPropertyOfType("Matrix", "matrix", new double[6]);
            // The domain is an array of value and label pairs.
            list.createPropertyOfType("Enumeration<Integer>", "enum", 1).setProperty("Domain", new object[,] { { 1, "One" }, { 2, "Two" } });
            var set = list.createPropertyOfType("String", "set", "a");
            // With DomainType set to Set, the flat domain makes a set editor rather than a plain
            // string one.
            set.setProperty("DomainType", "Set");
            set.setProperty("Domain", new object[] { "a", "b" });
            ((vcCOMgui.IvcGuiProperty)list.createPropertyOfType("Integer", "bits", 5)).SetHint("Subtype", "bitPattern:4");
            ((vcCOMgui.IvcGuiProperty)list.createPropertyOfType("String", "text", "x\ny")).SetHint("Subtype", "longText");
            list.createPropertyOfType("String", "string", "s");
            list.createPropertyOfType("Button", "button", 0);
            list.createPropertyOfType("PropertyList", "sub", null);
            list.createPropertyOfType("List<PropertyList>", "items", null);
            list.createPropertyOfType("List<Integer>", "numbers", new object[] { 1, 2 });

            var models = new Dictionary<string, System.Type>();
            for (int i = 0; i < list.PropertyCount; i++)
            {
                string name = list.getPropertyName(i);
                // Each property is turned into a model on its own, with any exception recorded
                // instead of thrown, so one failure does not hide the others.
                var error = Record.Exception(() => models[name] = TopLevelPropertyListModel.CreatePropertyModel(null, list.getPropertyObject(name)).GetType());
                // Mono has no PresentationCore: the bit models' brushes cannot load, so the bit
                // pattern editor shows itself only by failing there.
                if (error != null)
                {
                    // Only the bit pattern property may fail, and only because its BitModel cannot
                    // load; its expected type is then filled in so the asserts below still cover
                    // every property.
                    Assert.Equal("bits", name);
                    Assert.Contains("BitModel", error.Message);
                    models[name] = typeof(BitPatternPropertyModel);
                }
            }

            Assert.Equal(typeof(BooleanPropertyModel), models["bool"]);
            Assert.Equal(typeof(VectorPropertyModel), models["vector"]);
            Assert.Equal(typeof(ColorPropertyModel), models["colour"]);
            Assert.Equal(typeof(MatrixPropertyModel), models["matrix"]);
            Assert.Equal(typeof(EnumerationPropertyModel), models["enum"]);
            Assert.Equal(typeof(BasicSetDomainPropertyModel), models["set"]);
            Assert.Equal(typeof(BitPatternPropertyModel), models["bits"]);
            Assert.Equal(typeof(StringPropertyModel), models["text"]);
            Assert.Equal(typeof(PropertyModel), models["string"]);
            Assert.Equal(typeof(ButtonPropertyModel), models["button"]);
            Assert.Equal(typeof(PropertyListPropertyModel), models["sub"]);
            Assert.Equal(typeof(PropertyListListPropertyModel), models["items"]);
            Assert.Equal(typeof(ListPropertyModel), models["numbers"]);
        }
    
        [Fact]
        public void EditsReachTheHostAndHostChangesReachTheRow()
        {
            var list = new PropertyList();
            list.createPropertyOfType("Vector", "Position", new double[] { 1, 2, 3, 1 });
            list.createPropertyOfType("Enumeration<Integer>", "Mode", 1).setProperty("Domain", new object[,] { { 1, "Slow" }, { 2, "Fast" } });
            list.createPropertyOfType("Integer", "Count", 3);
            var top = Show(list);
            var vector = (VectorPropertyModel)top.Children[0];
            var mode = (EnumerationPropertyModel)top.Children[1];
            var count = (PropertyModel)top.Children[2];

            vector.IsExpanded = true;
            ((SimpleEditModel)vector.Children[1]).Value = 5.0;
            Assert.Equal(new double[] { 1, 5, 3, 1 }, (double[])list.getProperty("Position"));
            // The choice offers the domain's labels; picking "Fast" writes its value 2 to the
            // host.
            Assert.Equal(new object[] { "Slow", "Fast" }, mode.AllowedValues);
            mode.SelectedValue = "Fast";
            Assert.Equal(2, list.getProperty("Mode"));
            Assert.Equal("Fast", mode.SelectedValue);

            var changed = new List<string>();
            count.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // A change made directly on the host must raise Value on the row and update what the
            // row shows.
            list.setProperty("Count", 7);
            Assert.Contains("Value", changed);
            Assert.Equal(7, count.Value);
        }

        [Fact]
        public void ARefusedEditLeavesTheRowFollowingTheHost()
        {
            var list = new PropertyList();
            list.createProperty("Count", 3);
            var count = (PropertyModel)Show(list).Children[0];
            // "abc" cannot become an integer, so the edit throws.
            Assert.ThrowsAny<System.Exception>(() => count.Value = "abc");
            var changed = new List<string>();
            count.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // After the refused edit, the row must still follow host changes.
            list.setProperty("Count", 7);
            Assert.Contains("Value", changed);
        }

        [Fact]
        public void VectorSummaryAndChoiceAnnounceHostChanges()
        {
            var list = new PropertyList();
            list.createPropertyOfType("Vector", "Position", new double[4]);
            list.createPropertyOfType("Enumeration<Integer>", "Mode", 1).setProperty("Domain", new object[,] { { 1, "Slow" }, { 2, "Fast" } });
            var top = Show(list);
            var changed = new List<string>();
            // Each listener prefixes its property name, so the asserts can tell the two rows'
            // notifications apart.
            top.Children[0].PropertyChanged += (s, e) => changed.Add("Position." + e.PropertyName);
            top.Children[1].PropertyChanged += (s, e) => changed.Add("Mode." + e.PropertyName);
            list.setProperty("Position", new double[] { 1, 2, 3, 1 });
            list.setProperty("Mode", 2);
            // A vector row announces its summary text, and an enumeration row its selection.
            Assert.Contains("Position.StringValue", changed);
            Assert.Contains("Mode.SelectedValue", changed);
        }

        [Fact]
        public void NewPropertyOffersTheTypesTheListCreates()
        {
            // With CanCreateProperties set, even an empty list gets an add-property row, here its
            // only child.
            var add = (AddPropertyModel)Show(new PropertyList() { CanCreateProperties = true }).Children[0];
            // The offered types are listed in this order.
            Assert.Equal(new[] { "Integer", "Real", "Boolean", "String", "Vector", "PropertyList" }, add.Types.Select(t => t.TypeString));
        }

        [Fact]
        public void ButtonsTextsAndPicksWriteTheHost()
        {
            var list = new PropertyList();
            list.createPropertyOfType("Button", "Reset", 0);
            ((vcCOMgui.IvcGuiProperty)list.createPropertyOfType("String", "Script", "a")).SetHint("Subtype", "pythonScript");
            list.createPropertyOfType("Ref<Property>", "Signal", "").setProperty("Domain", new object[,] { { "Robot::Out1", "" }, { "Robot::Out2", "" }, { "Conveyor::In", "" } });
            var top = Show(list);
            var button = (ButtonPropertyModel)top.Children[0];
            var script = (StringPropertyModel)top.Children[1];
            var signal = (PropertyDomainPropertyModel)top.Children[2];

            button.Press();
            // Pressing the button writes to the host, taking the value from 0 to 1.
            Assert.Equal(1, list.getProperty("Reset"));

            // The pythonScript subtype also gives the text editor model, whose first child is a
            // TextEditorModel once expanded.
            script.IsExpanded = true;
            ((TextEditorModel)script.Children[0]).Text = "a\nb\nc";
            Assert.Equal("a\nb\nc", list.getProperty("Script"));
            // The summary is formatted with a line count and a character count: "a\nb\nc" has 3
            // lines and 5 characters.
            Assert.Equal(string.Format(Properties.Resources.LongStringSummary, 3, 5), script.Summary);

            Assert.Equal(3, signal.AllowedValues.Length);
            // The filter keeps the two Robot entries and drops Conveyor::In.
            signal.FilterValue = "Robot";
            Assert.Equal(new object[] { "Robot::Out1", "Robot::Out2" }, signal.AllowedValues);
            signal.SelectedValue = "Robot::Out2";
            // Picking a value writes it to the host as the reference.
            Assert.Equal("Robot::Out2", list.getProperty("Signal"));
        }

        [Fact]
        public void HostChangesFromAnotherThreadAreQueuedToTheDispatcher()
        {
            var list = new PropertyList();
            list.createProperty("Count", 3);
            var top = Show(list);
            var count = (PropertyModel)top.Children[0];
            var changed = new List<string>();
            count.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The host changes a value and adds a property on a thread other than the one whose
            // dispatcher the model uses.
            var host = new System.Threading.Thread(() => { list.setProperty("Count", 4); list.createProperty("Added", 1); });
            host.Start();
            host.Join();
            // Nothing is raised on the host thread; the changes wait in the dispatcher's queue.
            Assert.Empty(changed);
            var frame = new DispatcherFrame();
            // Pumps the dispatcher until a Background-priority item clears frame.Continue, so work
            // queued before it at that priority or higher has run.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);

            Assert.Contains("Value", changed);
            // The property added on the host thread shows up as a new row after the queue ran.
            Assert.Equal(new[] { "Count", "Added" }, RowNames(top));
        }

        [Fact]
        public void DeletingAPropertyRemovesItsOwnRow()
        {
            var list = new PropertyList() { CanCreateProperties = true };
            list.createPropertyOfType("Vector", "A", new double[4]);
            list.createProperty("B", 1);
            list.createProperty("C", 2);
            var top = Show(list);
            top.Children[0].IsExpanded = true;
            // The expanded vector A puts its four component rows right after it; the add-property
            // row stays last.
            Assert.Equal(new[] { "A", "X", "Y", "Z", "W", "B", "C", "AddPropertyModel" }, RowNames(top));

            ((SimpleViewModel)top.Children[1]).Delete();

            Assert.Null(list.getPropertyObject("B"));
            Assert.Equal(new[] { "A", "X", "Y", "Z", "W", "C", "AddPropertyModel" }, RowNames(top));
            // The remaining rows are renumbered from 0 to 6 with no gap.
            Assert.Equal(Enumerable.Range(0, 7), top.Rows.Select(r => r.RowIndex));

            // A moved property takes its open rows along, forward and back.
            top.Children.Move(0, 1);
            Assert.Equal(new[] { "C", "A", "X", "Y", "Z", "W", "AddPropertyModel" }, RowNames(top));
            top.Children.Move(1, 0);
            Assert.Equal(new[] { "A", "X", "Y", "Z", "W", "C", "AddPropertyModel" }, RowNames(top));
        }

        [Fact]
        public void ExpandingARowInsideAClosedListOpensTheListOnce()
        {
            var list = new PropertyList();
            // The Sub property's value is the nested list that the grid shows under it.
            var sub = (PropertyList)list.createPropertyOfType("PropertyList", "Sub", null).Value;
            sub.createPropertyOfType("Vector", "P", new double[4]);
            var top = Show(list);
            // Opens and closes both levels, so they were built once and now sit closed.
            top.Children[0].IsExpanded = true;
            top.Children[0].Children[0].IsExpanded = true;
            top.Children[0].Children[0].IsExpanded = false;
            top.Children[0].IsExpanded = false;

            // A closed list passes no rows of its children on; when it did, the row lookup ran forever.
            var expand = new System.Threading.Thread(() => top.Children[0].Children[0].IsExpanded = true) { IsBackground = true };
            expand.Start();
            Assert.True(expand.Join(5000));

            // Expanding P while Sub is closed opens Sub as well, and each row appears once with
            // RowIndex 0 to 5.
            Assert.Equal(new[] { "Sub", "P", "X", "Y", "Z", "W" }, RowNames(top));
            Assert.Equal(Enumerable.Range(0, 6), top.Rows.Select(r => r.RowIndex));
        }

        [Fact]
        public void ReadOnlyListsRefuseDeletion()
        {
            var list = new PropertyList();
            list.createProperty("A", 1);
            var top = Show(list);
            var row = (SimpleViewModel)top.Children[0];

            // A plain PropertyList cannot delete properties, so its rows are not deletable.
            Assert.False(row.IsDeletable);
            // Delete throws rather than quietly doing nothing, and the host keeps the property.
            Assert.Throws<System.InvalidOperationException>(() => row.Delete());
            Assert.NotNull(list.getPropertyObject("A"));
        }

        [Fact]
        public void ListItemsAreAddedFromTemplates()
        {
            var list = new PropertyList();
            var items = (PropertyListListProperty)list.createPropertyOfType("List<PropertyList>", "Points", null);
            var template = new PropertyListTemplate("Point", false);
            template.Properties.createPropertyOfType("Real", "X", 0.0);
            items.AddTemplate(template);
            // SupportsGenericValues adds a custom entry after the templates.
            items.SupportsGenericValues = true;
            var top = Show(list);
            var model = (PropertyListListPropertyModel)top.Children[0];
            model.IsExpanded = true;
            // When expanded, the list's first child is the row that adds items.
            var add = (AddSchemeItemModel)model.Children[0];
            Assert.Equal(new[] { "Point", Properties.Resources.CustomSchemeItemLabel }, add.Templates.Select(t => t.Label));

            // One item comes from the Point template and one from the custom entry.
            add.Templates[0].AddItem();
            add.Templates[1].AddItem();

            Assert.Equal(2, items.ValueCount);
            // The item made from the template takes its X property with the template's value 0.0.
            Assert.Equal(0.0, ((IvcPropertyList2)items.GetExtendedValueAt(0)).getProperty("X"));
            var rows = model.Children.OfType<SchemeItemModel>().ToArray();
            // Items are named by index, and the summary shows the template name, or the empty-item
            // text for the custom one.
            Assert.Equal(new[] { "#0", "#1" }, rows.Select(r => r.Name));
            Assert.Equal(new[] { "Point", Properties.Resources.EmptySchemeItemSummary }, rows.Select(r => r.Summary));
            // The list's summary is formatted with the item count, 2.
            Assert.Equal(string.Format(Properties.Resources.ListPropertySummary, 2), model.StringValue);
        }

        [Fact]
        public void TabListsSplitByPrefixAndFollowTheHost()
        {
            var list = new PropertyList() { CanCreateProperties = true };
            list.createProperty("Name", "robot");
            list.createProperty("Motion::Speed", 1.5);
            list.createProperty("Motion::Sub::Depth", 2);
            list.createProperty("Other::Mass", 3.0);
            var general = new CompositePropertyList();
            // An empty prefix takes only names without "::", so general gets just Name.
            general.AddProperties(list, string.Empty);
            var motion = new CompositePropertyList();
            motion.AddProperties(list, "Motion::");
            // The Motion tab strips its prefix and takes only one level under it, so
            // Motion::Sub::Depth is left out.
            var top = new TopLevelPropertyListModel(Dispatcher.CurrentDispatcher, motion, true, true);

            Assert.Equal(new[] { "Name" }, Enumerable.Range(0, general.PropertyCount).Select(general.getPropertyName));
            Assert.Equal(new[] { "Speed" }, RowNames(top));
            Assert.Equal("Speed", motion.getPropertyObject("Speed").getProperty("Name"));
            // Setting a value through the tab writes to the prefixed name in the host.
            motion.setProperty("Speed", 2.5);
            Assert.Equal(2.5, list.getProperty("Motion::Speed"));

            // Properties added to the host later join the tab when they match its prefix;
            // Other::Inertia does not.
            list.createProperty("Motion::Accel", 0.5);
            list.createProperty("Other::Inertia", 1.0);
            Assert.Equal(new[] { "Speed", "Accel" }, RowNames(top));
            ((SimpleViewModel)top.Children[0]).Delete();
            Assert.Null(list.getPropertyObject("Motion::Speed"));
            Assert.Equal(new[] { "Accel" }, RowNames(top));

            // A name two lists share stays while the list that supplied it keeps it.
            var other = new PropertyList() { CanCreateProperties = true };
            other.createProperty("Name", "cell");
            // general already holds Name from list, so other's Name is not what it shows.
            general.AddProperties(other);
            other.deleteProperty("Name");
            // Deleting Name from other leaves general showing list's value.
            Assert.Equal("robot", general.getProperty("Name"));

            // A cleared tab no longer follows its lists, also one that gave it no property.
            var tool = new CompositePropertyList();
            tool.AddProperties(list, "Tool::");
            // The Tool tab matched nothing in list before it was cleared.
            tool.Clear();
            list.createProperty("Tool::Grip", 1);
            // After Clear, a newly matching property in list is not taken up.
            Assert.Equal(0, tool.PropertyCount);
        }
    }
}
