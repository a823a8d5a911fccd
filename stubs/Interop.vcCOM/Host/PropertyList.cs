// Stand-in for the host application's property lists (the 3D host cannot be had here): an in-memory
// list of typed properties with listeners, handed to the panels and tests in place of the host's.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace vcCOM.Host
{
	public class PropertyList : IvcPropertyList2, IvcEventPropertyList, vcCOMcreate.IvcPropertyListCapabilities
	{
		private List<Property> properties = new List<Property>();
		private List<IvcPropertyListListener> listeners = new List<IvcPropertyListListener>();

		/// <summary>
		/// A list that can create properties can also delete them.
		/// </summary>
		public bool CanCreateProperties { get; set; }

		public int PropertyCount
		{
			get { return properties.Count; }
		}

		public string getPropertyName(int Index)
		{
			return properties[Index].Name;
		}

		public object getProperty(string Name)
		{
			return Find(Name).Value;
		}

		public void setProperty(string Name, object Value)
		{
			Find(Name).Value = Value;
		}

		public bool canDeleteProperty(string Name)
		{
			return CanCreateProperties && getPropertyObject(Name) != null;
		}

		public bool canSetProperty(string Name)
		{
			Property property = (Property)getPropertyObject(Name);
			return property != null && property.canSetProperty("Value");
		}

		/// <summary>
		/// The type follows the value: Integer, Real, Boolean, String, Vector (double[]) or PropertyList.
		/// </summary>
		public void createProperty(string Name, object Value)
		{
			string type = "String";
			if (Value is int)
				type = "Integer";
			else if (Value is double || Value is float)
				type = "Real";
			else if (Value is bool)
				type = "Boolean";
			else if (Value is double[])
				type = "Vector";
			else if (Value is IvcPropertyList2)
				type = "PropertyList";
			createPropertyOfType(type, Name, Value);
		}

		/// <summary>
		/// The types createProperty makes, none with parameters.
		/// </summary>
		public object CreatablePropertyTypes
		{
			get { return new[] { "Integer", "Real", "Boolean", "String", "Vector", "PropertyList" }.Select(t => (object)new PropertyType(t)).ToArray(); }
		}

		/// <summary>
		/// Type is Integer, Real, Boolean, String, Vector, Matrix, Button, PropertyList,
		/// Enumeration&lt;T&gt;, List&lt;PropertyList&gt;, List&lt;T&gt; or any other name (value kept as given).
		/// </summary>
		public IvcProperty createPropertyOfType(string Type, string Name, object Value)
		{
			if (getPropertyObject(Name) != null)
				throw new COMException("Property already exists: " + Name);
			Property property;
			if (Type == "List<PropertyList>")
				property = new PropertyListListProperty(this, Name);
			else if (Type.StartsWith("List<"))
				property = new ListProperty(this, Type, Name, Value);
			else
				property = new Property(this, Type, Name, Value);
			Add(property);
			return property;
		}

		public void deleteProperty(string Name)
		{
			if (!canDeleteProperty(Name))
				throw new COMException("Property cannot be deleted: " + Name);
			properties.Remove(Find(Name));
			foreach (IvcPropertyListListener listener in listeners.ToArray())
				listener.notifyPropertyDeleted(Name);
		}

		public IvcProperty getPropertyObject(string Name)
		{
			return properties.FirstOrDefault(p => p.Name == Name);
		}

		public object getExtendedProperty(string Name)
		{
			return Find(Name).ExtendedValue;
		}

		public bool addListener(ref IvcPropertyListListener listener)
		{
			if (listeners.Contains(listener))
				return false;
			listeners.Add(listener);
			return true;
		}

		public bool removeListener(ref IvcPropertyListListener listener)
		{
			return listeners.Remove(listener);
		}

		/// <summary>
		/// A copy with copies of all properties (used to make list items from a template).
		/// </summary>
		public PropertyList Clone()
		{
			PropertyList copy = new PropertyList();
			copy.CanCreateProperties = CanCreateProperties;
			foreach (Property property in properties)
				copy.properties.Add(property.Clone(copy));
			return copy;
		}

		internal void OnPropertyValueChanged(string name, object value)
		{
			foreach (IvcPropertyListListener listener in listeners.ToArray())
				listener.notifyPropertyValueChanged(name, value);
		}

		private void Add(Property property)
		{
			properties.Add(property);
			foreach (IvcPropertyListListener listener in listeners.ToArray())
				listener.notifyPropertyCreated(property.Name);
		}

		private Property Find(string name)
		{
			Property property = (Property)getPropertyObject(name);
			if (property == null)
				throw new COMException("No such property: " + name);
			return property;
		}

		private class PropertyType : vcCOMcreate.IvcPropertyType
		{
			public PropertyType(string name) { Name = name; }
			public string Name { get; private set; }
			public int ParameterCount { get { return 0; } }
			public object GetParameterTypes(int Index) { return new object[0]; }
			public string GetTypeString(object Parameters) { return Name; }
		}
	}
}
