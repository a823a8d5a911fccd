// Stand-ins for the host application's list properties (the 3D host cannot be had here): a list of
// plain values, and a list of property lists whose items are made from templates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace vcCOM.Host
{
	/// <summary>
	/// A List&lt;T&gt; property: the value is an array of the items.
	/// </summary>
	public class ListProperty : Property, IvcListProperty
	{
		public ListProperty(PropertyList owner, string type, string name, object value)
			: base(owner, type, name, value ?? new object[0])
		{
		}

		public int ValueCount
		{
			get { return ((Array)Value).Length; }
		}

		internal override Property Clone(PropertyList newOwner)
		{
			ListProperty copy = new ListProperty(newOwner, (string)getProperty("Type"), Name, Value);
			CopySetupTo(copy);
			return copy;
		}
	}

	/// <summary>
	/// A List&lt;PropertyList&gt; property: each item is a property list, made from one of the templates or,
	/// where generic values are allowed, empty (template name "").
	/// </summary>
	public class PropertyListListProperty : ListProperty, IvcPropertyListListProperty
	{
		private List<PropertyList> items = new List<PropertyList>();
		private Dictionary<PropertyList, PropertyListTemplate> itemTemplates = new Dictionary<PropertyList, PropertyListTemplate>();
		private List<PropertyListTemplate> templates = new List<PropertyListTemplate>();

		public PropertyListListProperty(PropertyList owner, string name)
			: base(owner, "List<PropertyList>", name, null)
		{
		}

		public bool SupportsGenericValues { get; set; }

		public void AddTemplate(PropertyListTemplate template)
		{
			templates.Add(template);
		}

		public override object Value
		{
			get { return items.ToArray(); }
			set
			{
				CheckWritable();
				items = ((object[])value).Cast<PropertyList>().ToList();
				NotifyValueChanged();
			}
		}

		public override object ExtendedValue
		{
			get { return Value; }
		}

		public object Templates
		{
			get { return templates.ToArray(); }
		}

		public object GetExtendedValueAt(int Index)
		{
			return items[Index];
		}

		public IvcPropertyListTemplate GetTemplateFromValue(object Value)
		{
			PropertyListTemplate template;
			PropertyList item = Value as PropertyList;
			return item != null && itemTemplates.TryGetValue(item, out template) ? template : null;
		}

		public object AddValueFromTemplate(string TemplateName)
		{
			CheckWritable();
			PropertyListTemplate template = templates.FirstOrDefault(t => t.Name == TemplateName);
			PropertyList item;
			if (template != null)
			{
				item = template.CreateInstance();
				itemTemplates.Add(item, template);
			}
			else if (TemplateName == "" && SupportsGenericValues)
			{
				item = new PropertyList() { CanCreateProperties = true };
			}
			else
			{
				throw new COMException("No such template: " + TemplateName);
			}
			items.Add(item);
			NotifyValueChanged();
			return item;
		}

		public void DeleteValueAt(int Index)
		{
			CheckWritable();
			itemTemplates.Remove(items[Index]);
			items.RemoveAt(Index);
			NotifyValueChanged();
		}

		internal override Property Clone(PropertyList newOwner)
		{
			PropertyListListProperty copy = new PropertyListListProperty(newOwner, Name);
			CopySetupTo(copy);
			copy.SupportsGenericValues = SupportsGenericValues;
			copy.templates.AddRange(templates);
			foreach (PropertyList item in items)
			{
				PropertyList itemCopy = item.Clone();
				copy.items.Add(itemCopy);
				if (itemTemplates.ContainsKey(item))
					copy.itemTemplates.Add(itemCopy, itemTemplates[item]);
			}
			return copy;
		}
	}

	/// <summary>
	/// A template of list items: Properties is the prototype that each new item copies.
	/// </summary>
	public class PropertyListTemplate : IvcPropertyListTemplate
	{
		private string name;
		private PropertyList properties = new PropertyList();

		public PropertyListTemplate(string name, bool canInstanceCreateProperties)
		{
			this.name = name;
			CanInstanceCreateProperties = canInstanceCreateProperties;
		}

		public string Name
		{
			get { return name; }
		}

		public bool CanInstanceCreateProperties { get; private set; }

		public PropertyList Properties
		{
			get { return properties; }
		}

		public PropertyList CreateInstance()
		{
			PropertyList item = properties.Clone();
			item.CanCreateProperties = CanInstanceCreateProperties;
			return item;
		}
	}
}
