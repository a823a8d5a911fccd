/*
 * A WPF control that shows a COM property list as a tree of view models and sends clicks and edits
 * from its template back into those models. Setting PropertyList, ShowPropertyListProperties or
 * AllowPropertyEdit rebuilds the tree: the old TopLevelPropertyListModel is detached, and a new
 * one becomes mainGrid's DataContext. Unloading drops the tree, and the next Loaded rebuilds it
 * unless a property change already did. The other classes model scheme items (property lists held
 * inside a list property) and the templates for adding them. They also model domain properties,
 * whose allowed values come from the property's "Domain" entry and can be narrowed to a picked
 * component's path prefix.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Syncfusion.Windows.Tools.Controls;
using vcCOM;
using System.Windows.Threading;
namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// COM-visible contract for the grid. The three backgrounds are plain ints here, while the
    /// control's own EditBackground and ReadOnlyBackground are Brush dependency properties.
    /// </summary>
    [ComVisible(true)]  
    public interface IPropertyGrid
    {
          
        vcCOM.IvcPropertyList2 PropertyList {get;set;}
        bool AllowPropertyEdit {get;set;}

        int PanelBackground {get;set;}
        int EditBackground {get;set;}
        int ReadOnlyBackground {get;set;}
    }

   /// <summary>
   /// COM-visible contract for placing the control inside a native window given by a handle, with
   /// position and size in integer coordinates.
   /// </summary>
   [ComVisible(true)]
   public interface IWindowHost
   {
      //Attach is called to let the user control host all otherwhise windows stuffs
      void Attach(IntPtr parentHandle, int x, int y, int width, int height);

      //Detach was called.
      void Detach();

      //Sets the new position and size of us when called
      void Move(int x, int y, int width, int height);
    
      //returns true if we are attached to someone
      bool IsAttached
      {
         get;
      }

      IntPtr ParentHandle
      {
         get;
      }
   }
   public partial class  PropertyGrid : UserControl
    {
        /// <summary>
        /// Registered with PropertyListChanged, so assigning a list rebuilds the whole tree.
        /// </summary>
        public static readonly DependencyProperty PropertyListProperty =
                DependencyProperty.Register("PropertyList", typeof(IvcPropertyList2), typeof(PropertyGrid),
                        new PropertyMetadata(PropertyListChanged));
        /// <summary>
        /// Neither background property has a change callback, so changing a brush never rebuilds
        /// the tree.
        /// </summary>
        public static readonly DependencyProperty EditBackgroundProperty =
                DependencyProperty.Register("EditBackground", typeof(Brush), typeof(PropertyGrid),
                        new PropertyMetadata());
        public static readonly DependencyProperty ReadOnlyBackgroundProperty =
                DependencyProperty.Register("ReadOnlyBackground", typeof(Brush), typeof(PropertyGrid),
                        new PropertyMetadata());
        /// <summary>
        /// Defaults to true and shares the rebuild callback, so toggling it rebuilds the tree with
        /// the new flag.
        /// </summary>
        public static readonly DependencyProperty ShowPropertyListPropertiesProperty =
                DependencyProperty.Register("ShowPropertyListProperties", typeof(bool), typeof(PropertyGrid),
                        new PropertyMetadata(true, PropertyListChanged));
        /// <summary>
        /// Also defaults to true and rebuilds on change; the value goes to the top-level model's
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty AllowPropertyEditProperty =
                DependencyProperty.Register("AllowPropertyEdit", typeof(bool), typeof(PropertyGrid),
                        new PropertyMetadata(true, PropertyListChanged));
        /// <summary>
        /// Root model currently set as mainGrid's DataContext. It is null before the first rebuild
        /// and after an unload.
        /// </summary>
        private TopLevelPropertyListModel topLevel = null;
        /// <summary>
        /// Set only when an unload dropped an existing tree; Loaded uses it to decide whether to
        /// rebuild.
        /// </summary>
        private bool treeDroppedOnUnload = false;

        /// <summary>
        /// The pick-component buttons call getCommand on this, so it must be assigned before either
        /// of those buttons is clicked.
        /// </summary>
        public IvcApplication2 Application = null;

        public PropertyGrid()
        {
            InitializeComponent();
            // Rebuilding happens on Loaded rather than here, because the tree is also dropped and
            // restored across unload/load cycles.
            Loaded += PropertyGrid_Loaded;
        }

        private void PropertyGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuild only if an unload dropped a tree and no property change has built a new one
            // since. On a first load the flag is false, so the tree exists only if one of the
            // three rebuilding properties was set.
            if (treeDroppedOnUnload && topLevel == null)
            {
                rebuildTree();
            }
            // Cleared on every load, so one unload causes at most one rebuild.
            treeDroppedOnUnload = false;
        }

        public IvcPropertyList2 PropertyList
        {
            get
            {
                return (IvcPropertyList2)GetValue(PropertyListProperty);
            }
            set
            {
                SetValue(PropertyListProperty, value);
            }
        }

        /// <summary>
        /// Shared by all three rebuilding properties. It ignores the old and new values and always
        /// rebuilds from the control's current state.
        /// </summary>
        private static void PropertyListChanged(DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            PropertyGrid grid = (PropertyGrid)d;
            grid.rebuildTree();
        }
        public Brush EditBackground
        {
            get
            {
                return (Brush)GetValue(EditBackgroundProperty);
            }
            set
            {
                SetValue(EditBackgroundProperty, value);
            }
        }
        public Brush ReadOnlyBackground
        {
            get
            {
                return (Brush)GetValue(ReadOnlyBackgroundProperty);
            }
            set
            {
                SetValue(ReadOnlyBackgroundProperty, value);
            }
        }
        public bool ShowPropertyListProperties
        {
            get
            {
                return (bool)GetValue(ShowPropertyListPropertiesProperty);
            }
            set
            {
                SetValue(ShowPropertyListPropertiesProperty, value);
            }
        }

        /// <summary>
        /// The new model reads the current values of all three properties, so the order they are
        /// set in does not matter. However, each set rebuilds again: setting all three builds three
        /// trees in turn, and only the last one is kept.
        /// </summary>
        private void rebuildTree()
        {
            if (topLevel != null)
            {
                // The previous tree is detached before it is replaced, so its models let go of the
                // property objects they hold.
                topLevel.DetachTree();
            }
            topLevel = new TopLevelPropertyListModel(Dispatcher, PropertyList, ShowPropertyListProperties, AllowPropertyEdit);
            // Replacing the DataContext rebinds everything under mainGrid to the new tree.
            mainGrid.DataContext = topLevel;
        }

        private void tvLabels_Unloaded(object sender, RoutedEventArgs e)
        {
            // On unload the tree is detached and dropped; it is rebuilt when the control is loaded
            // again or when one of those properties changes.
            if (topLevel != null)
            {
                topLevel.DetachTree();
                treeDroppedOnUnload = true;
            }
            // Nulling the root makes the Loaded check pass, so the tree comes back when the
            // control is shown again.
            topLevel = null;
        }

        private void ColorPicker_ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            //Syncfusion.Windows.Tools.ColorPicker has a bug and sets Color to Windows.Color rather than the 
            //expected Syncfusion.UI.Xaml._32ARGBColor which breaks VC property. Therfore, get the proporty from the UI control via data binding
            ColorPropertyModel context = (ColorPropertyModel)picker.DataContext;
            context.Color = picker.Color;
        }

        /// <summary>
        /// Runs in the opposite direction to ColorChanged: it copies the model's color into the
        /// picker once, when the picker is created.
        /// </summary>
        private void ColorPicker_Initialized(object sender, EventArgs e)
        {
            ColorPicker picker = (ColorPicker)sender;
            ColorPropertyModel context = (ColorPropertyModel)picker.DataContext;
            //Syncfusion.Windows.Tools.ColorPicker has a bug and sets Color to Windows.Color rather than the 
            //expected Syncfusion.UI.Xaml._32ARGBColor which breaks VC property
            picker.Color = context.Color;
        }

        /// <summary>
        /// Toggles one bit of a bit-field property per click. On a double click, the second
        /// button-up has ClickCount 2, so the bit flips once rather than twice.
        /// </summary>
        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            if (e.ClickCount == 1)
            {
                BitModel model = (BitModel)rect.DataContext;
                model.Value = !model.Value;
                // Fill is set from the model right after the toggle, so the rectangle shows the
                // new bit state immediately.
                rect.Fill = model.BitColor;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            PropertyTypeModel type = (PropertyTypeModel)item.DataContext;
            // Handled, so the parent type items that the click bubbles through create nothing.
            e.Handled = true;
            CreatePropertyDialog dialog = new CreatePropertyDialog();
            // The owner window keeps the modal dialog tied to the window that hosts this control.
            dialog.Owner = Window.GetWindow(this);
            // ShowDialog returns a nullable bool; only an explicit true (OK) creates a property,
            // and cancelling or closing the dialog creates nothing.
            if (dialog.ShowDialog() == true)
            {
                // The list reports the new property, and the tree adds its row from that.
                type.PropertyList.createPropertyOfType(type.TypeString, dialog.PropertyName, null);
            }
        }

        /// <summary>
        /// Menu items whose DataContext is not a template are ignored. For a template, AddItem goes
        /// through AddSchemeItemModel to SchemeProperty.AddValueFromTemplate, using the template
        /// name, or "" for the custom entry.
        /// </summary>
        private void AddSchemeItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem button = (MenuItem)sender;
            SchemeTemplateModel template = button.DataContext as SchemeTemplateModel;
            if (template != null)
            {
                template.AddItem();
            }
        }

        /// <summary>
        /// IsDeletable is checked before Delete because SchemeItemModel.Delete throws on a
        /// read-only list; checking first keeps a stray click from raising an exception.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            SimpleViewModel model = button.DataContext as SimpleViewModel;
            if (model != null && model.IsDeletable)
            {
                model.Delete();
            }
        }
        public bool AllowPropertyEdit
        {
            get
            {
                return (bool)GetValue(AllowPropertyEditProperty);
            }
            set
            {
                SetValue(AllowPropertyEditProperty, value);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ButtonPropertyModel model = (ButtonPropertyModel)button.DataContext;
            // The model decides what pressing a button property does; the handler only forwards
            // the click.
            model.Press();
        }
        /// <summary>
        /// Runs the host's interactive pick command. Param_2 is read as the picked flag and Param_3
        /// as the component path. A picked path becomes the selected value, and UpdateProperty then
        /// raises a change for AllowedValues. If the command is not found, nothing happens.
        /// </summary>
        private void Button_Click_Select_Component(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;            
            ComponentDomainPropertyModel model = (ComponentDomainPropertyModel)button.DataContext;
            vcCOM.IvcCommand interactivePickPositionCommand = Application.getCommand("interactivePickPosition");

            if (interactivePickPositionCommand != null)
            {
                interactivePickPositionCommand.execute();
                bool picked = (bool)interactivePickPositionCommand.getProperty("Param_2");
                if (picked)
                {
                    // update Contextmenu with picked componentPath              
                    string componentPath = (string)interactivePickPositionCommand.getProperty("Param_3");
                    model.SelectedValue = componentPath;
                    model.UpdateProperty();               
                }
            }
        }
        /// <summary>
        /// Same pick flow as the component selector, but the picked path becomes a filter. The
        /// chosen value stays as it is, and the list of allowed values is narrowed to entries under
        /// that path.
        /// </summary>
        private void Button_Select_Property_Component(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            PropertyDomainPropertyModel model = (PropertyDomainPropertyModel)button.DataContext;
            vcCOM.IvcCommand interactivePickPositionCommand = Application.getCommand("interactivePickPosition");

            if (interactivePickPositionCommand != null)
            {
                interactivePickPositionCommand.execute();
                bool picked = (bool)interactivePickPositionCommand.getProperty("Param_2");
                if (picked)
                {
                    // update Contextmenu with picked componentPath              
                    string componentPath = (string)interactivePickPositionCommand.getProperty("Param_3");
                    model.FilterValue = componentPath;
                    model.UpdateProperty();
                }
            }
        }
    }

    /// <summary>
    /// One entry in a list of property lists. Its children are the entry's own properties, plus an
    /// add row when new properties are allowed.
    /// </summary>
    class SchemeItemModel : SimpleViewModel
    {
        private PropertyListListPropertyModel owner;
        private IvcPropertyList2 item;
        private IvcPropertyListTemplate template;
        private int index;

        /// <summary>
        /// Setting Index also raises Name, because Name is built from it: index 2 shows as "#2".
        /// Delete removes the value at this index, so it must match the entry's current position.
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
                OnPropertyChanged("Index");
                OnPropertyChanged("Name");
            }
        }

        public IvcPropertyList2 Item
        {
            get
            {
                return item;
            }
        }

        /// <summary>
        /// An entry made from a template shows the template's name. Otherwise it shows its property
        /// count, for example 3 properties formatted into the generic summary, with a separate text
        /// for zero.
        /// </summary>
        public override string Summary
        {
            get
            {
                if (template != null)
                {
                    return template.Name;
                }

                int count = item.PropertyCount;
                if (count == 0)
                {
                    return Properties.Resources.EmptySchemeItemSummary;
                }
                return string.Format(Properties.Resources.GenericSchemeItemSummary, count);
            }
        }

        public SchemeItemModel(
                PropertyListListPropertyModel parent,
                IvcPropertyList2 item,
                IvcPropertyListTemplate template)
                :
                base(parent, true)
        {
            this.item = item;
            this.template = template;
            // Kept with its concrete type so IsDeletable and Delete can reach IsReadOnly and
            // SchemeProperty.
            this.owner = parent;
        }

        /// <summary>
        /// The base children are loaded first. Then one model is added per property, in index
        /// order, each looked up by name. The add row is last, and it appears only for generic
        /// entries or templates that let instances create properties.
        /// </summary>
        protected override void LoadChildren()
        {
            base.LoadChildren();
            int n = item.PropertyCount;
            for (int i = 0; i < n; i++)
            {
                string name = item.getPropertyName(i);
                IvcProperty itemProperty = item.getPropertyObject(name);
                Children.Add(TopLevelPropertyListModel.CreatePropertyModel(this, itemProperty));
            }
            if (template == null || template.CanInstanceCreateProperties)
            {
                Children.Add(new AddPropertyModel(this, item));
            }
        }

        public override String Name
        {
            get
            {
                return String.Format("#{0}", index);
            }
        }

        protected override void DetachItem()
        {
            base.DetachItem();
            // Release IvcProperty instances
            item = null;
            template = null;
        }

        /// <summary>
        /// An entry can be deleted exactly when its owning list is not read-only.
        /// </summary>
        public override bool IsDeletable
        {
            get
            {
                return !owner.IsReadOnly;
            }
        }
        /// <summary>
        /// Throws on a read-only owner. Otherwise it asks the owning scheme property to delete the
        /// value at the current index; the entry is not removed from the tree here.
        /// </summary>
        public override void Delete()
        {
            if (owner.IsReadOnly)
            {
                throw new InvalidOperationException(Properties.Resources.ErrorCannotDeleteItemsFromReadOnlyList);
            }
            owner.SchemeProperty.DeleteValueAt(index);
        }
    }

    // Model for editing VC 'Domain' properties, i.e. sets of normal values. This variant is used for those
    // cases where a VC Property object references a specific category in an IvcPropertyInformation object that
    // allows determining the type of domain property.
    class PropertyDomainPropertyModel : SetDomainPropertyModel
    {
        /// <summary>
        /// Null until a component is picked; after that it holds the picked path with "::"
        /// appended.
        /// </summary>
        String FilterComponent;
        public PropertyDomainPropertyModel(PropertyTreeViewModel parent, IvcProperty property) : base(parent, property)
        {
        }


        /// <summary>
        /// The selected value is the property's Value itself, with no conversion.
        /// </summary>
        public override object SelectedValue
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
        /// <summary>
        /// The getter returns the stored text with its suffix. Setting "Robot" stores "Robot::", so
        /// only entries beginning with "Robot::" pass the filter.
        /// </summary>
        public object FilterValue
        {
            get
            {
                return FilterComponent;
            }
            set
            {
                FilterComponent = value + "::";
            }
        }
        // for ComponentSet, FilterComponent gets set when pick component is called
        public override object[] AllowedValues
        {
            get
            {
                // "Domain" comes as either a one- or two-dimensional array. For the
                // two-dimensional form, only column 0 of each row becomes a choice. When a filter
                // is set, only strings starting with it are kept.
                try
                {
                    object rawValue = Property.getProperty("Domain");
                    object[] rv = rawValue as object[];
                    object[,] retval2D = rawValue as object[,];
                    if (retval2D != null)
                    {
                        // it is an object[n,m] - should never happen
                        // only the values for the list go into AllowedValues, containerpaths and conainernames are irrelevant
                                               
                        if ((FilterComponent != null) && (FilterComponent != ""))
                        {
                            // filter components by using Filtercomponentname to get 
                            int n = retval2D.GetLength(0); // No. of items in the array
                            
                            // The filter makes two passes: the first counts matches to size the
                            // array exactly, and the second fills it. With filter "A::" and column
                            // values "A::x", "B::y", "A::z", the result is the two entries "A::x"
                            // and "A::z".
                            int j = 0;
                            for (int i = 0; i < n; i++)
                            {
                                if (FilterComponent != "")
                                {
                                    String s = (String)retval2D[i, 0];
                                    if (s.StartsWith(FilterComponent))
                                        j = j + 1;
                                }
                            }
                            rv = new object[j];
                            j = 0;
                            for (int i = 0; i < n; i++)
                            {
                                if ((FilterComponent != null) && (FilterComponent != ""))
                                {
                                    String s = (String) retval2D[i, 0];
                                    if (s.StartsWith(FilterComponent))
                                        rv[j++] = s;
                                }
                            }
                        }
                        else
                        {
                            // Without a filter, the first column of every row is copied in row
                            // order.
                            int n = retval2D.GetLength(0);
                            rv = new object[n];
                            for (int i = 0; i < n; i++)
                            {
                                rv[i] = retval2D[i, 0];
                            }
                       }
                    }
                    else
                    {

                        // The one-dimensional list is filtered into a new array with the same
                        // count-then-fill passes; the array returned by the property is left as it
                        // is.
                        if ((FilterComponent != null) && (FilterComponent != ""))
                        {
                            int count = rv.GetLength(0);
                            int j = 0;
                            for (int i = 0; i < count; i++)
                            {
                                String s = (String)rv[i];
                                if (s.StartsWith(FilterComponent))
                                    j = j + 1;
                            }
                            object[] rv2 = new object[j];
                            j = 0;
                            for (int i = 0; i < count; i++)
                            {
                                String s = (String)rv[i];
                                if (s.StartsWith(FilterComponent))
                                    rv2[j++] = s;
                            }
                            return rv2;
                        }

                    }
                    return rv;
                }
                catch (COMException)
                {
                    // A COM error while reading the domain yields an empty list of choices instead
                    // of an exception in the binding; other exceptions still propagate.
                    return new object[0];
                }
            }
        }

        /// <summary>
        /// Raising a change for AllowedValues makes bound lists read the getter again, so a new
        /// filter takes effect at once.
        /// </summary>
        public void UpdateProperty()
        {
            OnPropertyChanged("AllowedValues");
        }
    }

    // Model for editing VC 'Domain' properties, i.e. sets of normal values. This variant is used for those
    // cases where a VC Property object does not reference a specific category in an IvcPropertyInformation
    // object that allows determining the type of domain property. This way we can show the correct set of
    // possible values without actually knowing what it represents.
    class BasicSetDomainPropertyModel : SetDomainPropertyModel
    {
        public BasicSetDomainPropertyModel(PropertyTreeViewModel parent, IvcProperty property) : base(parent, property)
        {
        }

        public override object SelectedValue
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
        /// <summary>
        /// Same conversion of the domain value as the filtered variant, but with no filter and no
        /// COMException handling, so COM errors reach the caller.
        /// </summary>
        public override object[] AllowedValues
        {
            get
            {
                object rawValue = Property.getProperty("Domain");
                object[] rv = rawValue as object[];
                object[,] retval2D = rawValue as object[,];

                if (retval2D != null)
                {
                    // it is an object[n,m] - should never happen
                    int n = retval2D.GetLength(0); // No. of items in the array
                    rv = new object[n];
                    for (int i = 0; i < n; i++)
                    {
                        rv[i] = retval2D[i, 0];
                    }
                }

                return rv;
            }
        }
    }

    /// <summary>
    /// Editor row that offers the ways to add an entry to a list of property lists.
    /// </summary>
    class AddSchemeItemModel : EditorModel
    {
        private PropertyListListPropertyModel owner;

        public AddSchemeItemModel(PropertyListListPropertyModel owner)
                :
                base(owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Builds one model per template, plus a trailing custom entry with a null template when
        /// SupportsGenericValues is set. For example, two templates plus generic support give three
        /// entries, with the custom one at index 2. Fresh models are created on every read.
        /// </summary>
        public SchemeTemplateModel[] Templates
        {
            get
            {
                object[] objTemplates = (object[])owner.SchemeProperty.Templates;
                int n = objTemplates.Length;
                if (owner.SchemeProperty.SupportsGenericValues)
                {
                    ++n;
                }
                SchemeTemplateModel[] templates = new SchemeTemplateModel[n];
                for (int i = 0; i < objTemplates.Length; i++)
                {
                    templates[i] = new SchemeTemplateModel(this, (IvcPropertyListTemplate)objTemplates[i]);
                }
                if (owner.SchemeProperty.SupportsGenericValues)
                {
                    templates[n - 1] = new SchemeTemplateModel(this, null);
                }
                return templates;
            }
        }

        /// <summary>
        /// Passes the template name through; the custom entry passes "".
        /// </summary>
        public void AddItem(string tname)
        {
            owner.SchemeProperty.AddValueFromTemplate(tname);
        }
    }

    /// <summary>
    /// Menu entry for one template; only the template's name is kept, with "" standing for the
    /// custom, template-less choice.
    /// </summary>
    class SchemeTemplateModel
    {
        private string name;
        private AddSchemeItemModel owner;

        public SchemeTemplateModel(AddSchemeItemModel owner, IvcPropertyListTemplate template)
        {
            this.owner = owner;
            if (template != null)
            {
                name = template.Name;
            }
            else
            {
                name = "";
            }
        }

        /// <summary>
        /// An empty name shows the resource label for a custom item instead of a blank menu entry.
        /// </summary>
        public string Label
        {
            get
            {
                if (name != "")
                {
                    return name;
                }
                return Properties.Resources.CustomSchemeItemLabel;
            }
        }

        /// <summary>
        /// Adds a new entry through the owning row, using the stored name.
        /// </summary>
        public void AddItem()
        {
            owner.AddItem(name);
        }
    }

}
