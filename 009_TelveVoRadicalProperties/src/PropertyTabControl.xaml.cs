namespace TelveVo.Radical.Properties
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using vcCOM;
	using vcCOMgui;

	/// <summary>
	/// Interaction logic for PropertyTabControl.xaml
	/// </summary>
	public partial class PropertyTabControl : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Basic part of a mode that determines how tabs are created.
		/// </summary>
		[Flags]
		public enum TabModes : int
		{
			None = 0,
			FromPropertyListProperties = 1,
			/// <summary>
			/// These are flags and may be combined; a value of 3 builds tabs both from sublist
			/// properties and from name prefixes.
			/// </summary>
			FromPropertyNames = 2,
		}

		/// <summary>
		/// Associates a friendly name with an associated property list.
		/// </summary>
		public struct PropertyListEntry
		{
			/// <summary>
			/// Name of the list.
			/// </summary>
			public string Name;

			/// <summary>
			/// Underlying <see cref="IvcPropertyList2"/>.
			/// </summary>
			public IvcPropertyList2 PropertyList;

			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyListEntry"/> struct.
			/// </summary>
			/// <param name="name">
			/// Name of the associated list.
			/// </param>
			/// <param name="propertyList">
			/// List to associate with the name.
			/// </param>
			public PropertyListEntry(string name, IvcPropertyList2 propertyList)
			{
				this.Name = name;
				this.PropertyList = propertyList;
			}
		}

		private TabModes tabMode;
		private IvcPropertyList2 propertyList;
		private TopLevelPropertyTabModel model;
		private bool allowPropertyEdit;
		private Brush editBackground;
		private Brush readOnlyBackground;
		private PropertyListEntry[] additionalPropertyLists;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyTabControl"/>.
		/// </summary>
		public PropertyTabControl()
		{
			this.model = new TopLevelPropertyTabModel();
			this.tabMode = TabModes.FromPropertyListProperties;
			// Both brushes copy the background as it is at construction; later Background changes
			// do not follow.
			this.editBackground = this.Background;
			this.readOnlyBackground = this.Background;
			this.additionalPropertyLists = new PropertyListEntry[0];
			this.InitializeComponent();
			// This must come after InitializeComponent, which is what creates tabControl.
			this.tabControl.DataContext = this.model;
		}

		/// <summary>
		/// Gets or sets a set of friendly names to property lists that are
		/// shown as subproperties on tab headings.
		/// </summary>
		public PropertyListEntry[] AdditionalPropertyLists
		{
			get { return this.additionalPropertyLists; }
			set 
			{
				this.additionalPropertyLists = value;
				// Every setter rebuilds all tabs from scratch, so setting several properties in a
				// row rebuilds several times.
				this.ExtractSublists();
				this.OnPropertyChanged("AdditionalPropertyLists");
			}
		}

		/// <summary>
		/// Gets or sets the underlying <see cref="IvcPropertyList2"/>.
		/// </summary>
		public IvcPropertyList2 PropertyList
		{
			get { return this.propertyList; }
			set
			{
				this.propertyList = value;
				this.ExtractSublists();
				this.OnPropertyChanged("PropertyList");
			}
		}

		/// <summary>
		/// Gets or sets a bitmask describing the way that tab headers are generated.
		/// </summary>
		public TabModes TabMode
		{
			get { return this.tabMode; }
			set 
			{
				this.tabMode = value;
				this.ExtractSublists();
				this.OnPropertyChanged("TabMode");
			}
		}

		/// <summary>
		/// Gets or sets whether properties are editable.
		/// </summary>
		public bool AllowPropertyEdit
		{
			get { return this.allowPropertyEdit; }
			set
			{
				this.allowPropertyEdit = value;
				this.OnPropertyChanged("AllowPropertyEdit");
			}
		}

		/// <summary>
		/// Gets or sets the background color of property editors.
		/// </summary>
		public Brush EditBackground
		{
			get { return this.editBackground; }
			set
			{
				this.editBackground = value;
				this.OnPropertyChanged("EditBackground");
			}
		}

		/// <summary>
		/// Gets or sets the background color of read-only property editors.
		/// </summary>
		public Brush ReadOnlyBackground
		{
			get { return this.readOnlyBackground; }
			set
			{
				this.readOnlyBackground = value;
				this.OnPropertyChanged("ReadOnlyBackground");
			}
		}

		private void ExtractSublists()
		{
			// Old tabs are detached before the collection is cleared, so none are dropped while
			// still attached.
			this.model.Detach();
			this.model.Tabs.Clear();
			// A null list leaves no tabs at all, not even the general tab, and the additional
			// lists are ignored too.
			if (this.propertyList == null)
			{
				return;
			}

			int nProps = this.propertyList.PropertyCount;
			var dict = new Dictionary<string, PropertyListTabModel>();
			var generalTab = new PropertyListTabModel(Properties.Resources.GeneralTabCaption);
			for (int i = 0; i < nProps; i++)
			{
				string name = this.propertyList.getPropertyName(i);
				IvcProperty prop = this.propertyList.getPropertyObject(name);

				// Extract non-property subtypes
				if ((this.tabMode & TabModes.FromPropertyListProperties) == TabModes.FromPropertyListProperties)
				{
					string type = (string)prop.getProperty("Type");
					if (type == "PropertyList")
					{
						var valueList = (IvcPropertyList2)prop.ExtendedValue;
						// An empty sublist gets no tab.
						if (valueList.PropertyCount > 0)    // Skip anything that's an empty list
						{
							PropertyListTabModel model;
							// Tabs are keyed by name, so a sublist, a name prefix and an
							// additional list that share a name all merge into one tab.
							if (dict.ContainsKey(name))
							{
								model = dict[name];
							}
							else
							{
								model = new PropertyListTabModel(name);
								dict.Add(name, model);
							}

							model.Properties.AddProperties(valueList);
						}
					}
				}

				// Extract property subtypes
				if ((this.tabMode & TabModes.FromPropertyNames) == TabModes.FromPropertyNames)
				{
					// The text before the first "::" picks the tab, so "Motion::Speed" goes to the
					// "Motion" tab. Names without "::" get no tab of their own.
					int index = name.IndexOf("::");
					if (index >= 0)
					{
						string subName = name.Substring(0, index);
						PropertyListTabModel model;
						if (dict.ContainsKey(subName))
						{
							model = dict[subName];
						}
						else
						{
							model = new PropertyListTabModel(subName);
							dict.Add(subName, model);
						}

						// All properties with this prefix are added in one call the first time the
						// prefix is seen, so later properties sharing that prefix add nothing
						// more.
						if (!model.ContainsMainProperties)
						{
							model.Properties.AddProperties(this.propertyList, subName + "::");
							model.ContainsMainProperties = true;
						}
					}
				}
			}

			// Merge in auxilliary property lists
			for (int i = 0; i < this.additionalPropertyLists.Length; i++)
			{
				IvcPropertyList2 valueList = this.additionalPropertyLists[i].PropertyList;
				string name = this.additionalPropertyLists[i].Name;
				// Empty additional lists are skipped, just like empty sublists.
				if (valueList.PropertyCount > 0)   // Skip anything that's an empty list
				{
					PropertyListTabModel model;
					if (dict.ContainsKey(name))
					{
						model = dict[name];
					}
					else
					{
						model = new PropertyListTabModel(name);
						dict.Add(name, model);
					}

					model.Properties.AddProperties(valueList);
				}
			}

			// Fill in general tab
			if ((this.tabMode & TabModes.FromPropertyNames) == TabModes.FromPropertyNames)
			{
				// In name mode the general tab uses the prefixed overload with an empty prefix;
				// otherwise it uses the overload with no prefix.
				generalTab.Properties.AddProperties(this.propertyList, string.Empty);
			}
			else
			{
				generalTab.Properties.AddProperties(this.propertyList);
			}

			// If this control is based on property list properties, hide subproperties on the general tab
			if ((this.tabMode & TabModes.FromPropertyListProperties) == TabModes.FromPropertyListProperties)
			{
				generalTab.ShowSubProperties = false;
			}

			// The general tab always comes first, and the other tabs follow in key order.
			List<string> sorted = new List<string>(dict.Keys);
			sorted.Sort();
			this.model.Tabs.Add(generalTab);
			foreach (string key in sorted)
			{
				this.model.Tabs.Add(dict[key]);
			}

			if (this.tabControl.SelectedItem == null)
			{
				// Items[0] always exists here, because the general tab was just added.
				this.tabControl.SelectedItem = this.tabControl.Items[0];
			}
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Handles the change of a property value.  Fires the appropriate event.
		/// </summary>
		/// <param name="propertyName">
		/// Name of the property.
		/// </param>
		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
