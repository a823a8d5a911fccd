/*
 * Merges several property lists into one list that hosts can read, write and listen to. Each added
 * source gets an Inclusion, which listens to that source's events, turns source names into local
 * names (dropping an optional prefix and skipping nested "::" names) and calls the owner's
 * OnPropertyCreated, OnPropertyDeleted or OnPropertyValueChanged. Those methods keep a map from
 * local name to NameWrapper and pass each change on to this list's own listeners. A NameWrapper
 * shows one property under its local name and passes on its events with itself as the sender. New
 * properties are created in the list set through SetCreateList, with its prefix added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelveVo.Radical.Properties
{
	internal class CompositePropertyList : vcCOM.IvcPropertyList2, vcCOM.IvcEventPropertyList
	{
		/// <summary>
		/// Keys are local names. Each wrapper remembers the Inclusion that supplied it, so deletes
		/// go back to the right source.
		/// </summary>
		private Dictionary<string, NameWrapper> properties = new Dictionary<string, NameWrapper>();
		private List<vcCOM.IvcPropertyListListener> listeners = new List<vcCOM.IvcPropertyListListener>();
		/// <summary>
		/// Holds every Inclusion until Clear detaches it.
		/// </summary>
		private List<Inclusion> inclusions = new List<Inclusion>();

		/// <summary>
		/// While this is null, CanCreateProperties is false and both create methods throw
		/// InvalidOperationException.
		/// </summary>
		private vcCOM.IvcPropertyList2 createList = null;
		private string createPrefix = "";

		public CompositePropertyList()
		{

		}

		/// <summary>
		/// Names are taken unchanged. A name already in the map is ignored by OnPropertyCreated, so
		/// the source added first keeps a shared name.
		/// </summary>
		public void AddProperties(vcCOM.IvcPropertyList2 propertyList)
		{
			Inclusion include = new Inclusion(this, propertyList);
			inclusions.Add(include);
			int count = propertyList.PropertyCount;
			for (int index = 0; index < count; index++)
			{
				string name = propertyList.getPropertyName(index);
				OnPropertyCreated(include, name, propertyList.getPropertyObject(name));
			}
		}

		/// <summary>
		/// With prefix "Arm::", "Arm::Length" becomes "Length", "Arm::Joint::Angle" is skipped
		/// because "Joint::Angle" still contains "::", and "Base" is skipped. Inclusion.CheckName
		/// applies the same rule to later events.
		/// </summary>
		public void AddProperties(vcCOM.IvcPropertyList2 propertyList, string prefix)
		{
			Inclusion include = new Inclusion(this, propertyList, prefix);
			inclusions.Add(include);
			int count = propertyList.PropertyCount;
			for (int index = 0; index < count; index++)
			{
				string fullName = propertyList.getPropertyName(index);
				if (fullName.StartsWith(prefix))
				{
					string name = fullName.Substring(prefix.Length);
					if (!name.Contains("::"))
						OnPropertyCreated(include, name, propertyList.getPropertyObject(fullName));
				}
			}
		}

		public void Clear()
		{
			// The inclusions are taken from every source added, including those that supplied
			// no properties.
			Inclusion[] inclusions = this.inclusions.ToArray();
			this.inclusions.Clear();
			// A null source matches every entry, and each call removes one key, so the loop ends
			// with an empty map and a delete notice for each name.
			while (properties.Count > 0)
				OnPropertyDeleted(null, properties.Keys.First());
			// Sources are detached only after all wrappers are gone.
			foreach (Inclusion inclusion in inclusions)
				inclusion.Detach();
		}

		private void SetCreateList(vcCOM.IvcPropertyList2 createList, string createPrefix)
		{
			this.createList = createList;
			this.createPrefix = createPrefix;
		}

		#region IvcPropertyList2 Members

		public bool CanCreateProperties
		{
			get { return createList != null && createList.CanCreateProperties; }
		}

		#endregion

		#region IvcPropertyList Members

		public int PropertyCount
		{
			get { return properties.Count; }
		}

		/// <summary>
		/// The local name is turned back into the source name, so the source decides. An unknown
		/// name gives false instead of an exception.
		/// </summary>
		public bool canDeleteProperty(string Name)
		{
			if (properties.ContainsKey(Name))
			{
				NameWrapper wrapper = properties[Name];
				Inclusion inclusion = wrapper.Source;
				return inclusion.Source.canDeleteProperty(inclusion.NameToSource(Name));
			}
			else
				return false;
		}

		public bool canSetProperty(string Name)
		{
			return properties.ContainsKey(Name) && (bool)properties[Name].getProperty("Writable");
		}

		/// <summary>
		/// With prefix "Arm::", "Length" is created as "Arm::Length". The map gains an entry only
		/// when an included source reports the creation.
		/// </summary>
		public void createProperty(string Name, object Value)
		{
			if (createList == null)
				throw new InvalidOperationException();
			createList.createProperty(createPrefix + Name, Value);
		}

		public vcCOM.IvcProperty createPropertyOfType(string Type, string Name, object Value)
		{
			if (createList == null)
				throw new InvalidOperationException();
			return createList.createPropertyOfType(Type, createPrefix + Name, Value);
		}

		/// <summary>
		/// The map is not changed here. The entry goes away when the source's delete event comes
		/// back through its Inclusion.
		/// </summary>
		public void deleteProperty(string Name)
		{
			if (properties.ContainsKey(Name))
			{
				NameWrapper wrapper = properties[Name];
				Inclusion inclusion = wrapper.Source;
				inclusion.Source.deleteProperty(inclusion.NameToSource(Name));
			}
			else
				throw new KeyNotFoundException(Properties.Resources.ErrorPropertyNotFound);
		}

		public object getExtendedProperty(string Name)
		{
			if (properties.ContainsKey(Name))
				return properties[Name].ExtendedValue;
			else
				throw new KeyNotFoundException(Properties.Resources.ErrorPropertyNotFound);
		}

		public object getProperty(string Name)
		{
			if (properties.ContainsKey(Name))
				return properties[Name].Value;
			else
				throw new KeyNotFoundException(Properties.Resources.ErrorPropertyNotFound);
		}

		public string getPropertyName(int Index)
		{
			if (Index < 0 || Index >= properties.Count)
				throw new IndexOutOfRangeException();
			// Indexes follow the dictionary's enumeration order, and Skip walks the keys, so each
			// lookup is linear in Index.
			return properties.Keys.Skip(Index).First();
		}

		public vcCOM.IvcProperty getPropertyObject(string Name)
		{
			if (properties.ContainsKey(Name))
				return properties[Name];
			else
				throw new KeyNotFoundException(Properties.Resources.ErrorPropertyNotFound);
		}

		public void setProperty(string Name, object Value)
		{
			if (properties.ContainsKey(Name))
				properties[Name].Value = Value;
			else
				throw new KeyNotFoundException(Properties.Resources.ErrorPropertyNotFound);
		}

		#endregion

		#region IvcEventPropertyList Members

		public bool addListener(ref vcCOM.IvcPropertyListListener listener)
		{
			// A listener that is already registered is not added again, and the call returns
			// false.
			if (listeners.Contains(listener))
				return false;
			listeners.Add(listener);
			return true;
		}

		public bool removeListener(ref vcCOM.IvcPropertyListListener listener)
		{
			if (listeners.Contains(listener))
			{
				listeners.Remove(listener);
				return true;
			}
			return false;
		}

		#endregion

		private void OnPropertyCreated(Inclusion source, string name, vcCOM.IvcProperty originalProperty)
		{
			// On a duplicate name nothing is added and listeners are not told, so the existing
			// owner keeps the name.
			if (!properties.ContainsKey(name))
			{
				properties.Add(name, new NameWrapper(this, name, originalProperty, source));
				foreach (vcCOM.IvcPropertyListListener listener in listeners)
					listener.notifyPropertyCreated(name);
			}
		}

		private void OnPropertyDeleted(Inclusion source, string name)
		{
			// Only the Inclusion that owns the entry can remove it, so a source whose same-named
			// property was never added cannot remove another source's entry. A null source (from
			// Clear) matches any owner.
			if (properties.ContainsKey(name) && (source == null || properties[name].Source == source))
			{
				NameWrapper wrapper = properties[name];
				// The wrapper stops listening to the underlying property before it leaves the map.
				wrapper.Detach();
				properties.Remove(name);
				foreach (vcCOM.IvcPropertyListListener listener in listeners)
					listener.notifyPropertyDeleted(name);
			}
		}

		private void OnPropertyValueChanged(Inclusion source, string name, object value)
		{
			// Forwarded without a map lookup, under the local name Inclusion worked out.
			foreach (vcCOM.IvcPropertyListListener listener in listeners)
				listener.notifyPropertyValueChanged(name, value);
		}

		/// <summary>
		/// Links one source list to the owner. It subscribes to the source when the source raises
		/// events and converts names in both directions.
		/// </summary>
		private class Inclusion : vcCOM.IvcPropertyListListener
		{
			private CompositePropertyList owner;

			private vcCOM.IvcPropertyList2 source;
			private string prefix;

			public Inclusion(CompositePropertyList owner, vcCOM.IvcPropertyList2 source)
			{
				this.owner = owner;
				this.source = source;
				// A null prefix turns off all filtering. An empty prefix is different: every name
				// matches, but names containing "::" are still dropped.
				this.prefix = null;
				if (source is vcCOM.IvcEventPropertyList)
				{
					vcCOM.IvcPropertyListListener listener = this;
					((vcCOM.IvcEventPropertyList)source).addListener(ref listener);
				}
			}

			public Inclusion(CompositePropertyList owner, vcCOM.IvcPropertyList2 source, string prefix)
			{
				this.owner = owner;
				this.source = source;
				this.prefix = prefix;
				if (source is vcCOM.IvcEventPropertyList)
				{
					vcCOM.IvcPropertyListListener listener = this;
					((vcCOM.IvcEventPropertyList)source).addListener(ref listener);
				}
			}

			~Inclusion()
			{
				Detach();
			}

			/// <summary>
			/// Source is set to null, so later calls, including the one from the finalizer, do
			/// nothing, and Source then returns null.
			/// </summary>
			public void Detach()
			{
				if (source != null)
				{
					if (source is vcCOM.IvcEventPropertyList)
					{
						vcCOM.IvcPropertyListListener listener = this;
						((vcCOM.IvcEventPropertyList)source).removeListener(ref listener);
					}
					source = null;
				}
			}

			public vcCOM.IvcPropertyList2 Source
			{
				get { return source; }
			}

			/// <summary>
			/// Gives false for names outside this inclusion. With prefix "Arm::": "Arm::Length"
			/// gives true with "Length", "Arm::A::B" gives false, and "Base" gives false with "".
			/// </summary>
			private bool CheckName(string name, out string localName)
			{
				if (prefix == null)
				{
					localName = name;
					return true;
				}
				else if (name.StartsWith(prefix))
				{
					localName = name.Substring(prefix.Length);
					return !localName.Contains("::");
				}
				else
				{
					localName = "";
					return false;
				}
			}

			/// <summary>
			/// Reverses the stripping: "Length" with prefix "Arm::" gives "Arm::Length".
			/// </summary>
			public string NameToSource(string name)
			{
				if (prefix == null)
					return name;
				else
					return prefix + name;
			}

			#region IvcPropertyListListener Members

			public void notifyPropertyCreated(string Name)
			{
				string localName;
				if (CheckName(Name, out localName))
					owner.OnPropertyCreated(this, localName, source.getPropertyObject(Name));
			}

			public void notifyPropertyDeleted(string Name)
			{
				string localName;
				if (CheckName(Name, out localName))
					owner.OnPropertyDeleted(this, localName);
			}

			public void notifyPropertyValueChanged(string Name, object Value)
			{
				string localName;
				if (CheckName(Name, out localName))
					owner.OnPropertyValueChanged(this, localName, Value);
			}

			#endregion
		}

		/// <summary>
		/// Shows an underlying property under its local name. It passes on that property's events
		/// with itself as the sender and reports the composite list as its PropertyList.
		/// </summary>
		private class NameWrapper : vcCOM.IvcEventProperty, vcCOM.IvcEventPropertyListener, vcCOMgui.IvcGuiProperty
		{
			private CompositePropertyList owner;
			private vcCOM.IvcProperty property;
			private string name;
			private List<vcCOM.IvcEventPropertyListener> listeners = new List<vcCOM.IvcEventPropertyListener>();

			private Inclusion source;

			public NameWrapper(CompositePropertyList owner, string name, vcCOM.IvcProperty property, Inclusion source)
			{
				this.owner = owner;
				this.name = name;
				this.property = property;
				this.source = source;
				// The wrapper subscribes only when the property raises events. Detach undoes this.
				if (property is vcCOM.IvcEventProperty)
				{
					vcCOM.IvcEventPropertyListener listener = this;
					((vcCOM.IvcEventProperty)property).addListener(ref listener);
				}
			}

			~NameWrapper()
			{
				Detach();
			}

			public void Detach()
			{
				if (property != null)
				{
					if (property is vcCOM.IvcEventProperty)
					{
						vcCOM.IvcEventPropertyListener listener = this;
						((vcCOM.IvcEventProperty)property).removeListener(ref listener);
					}
					property = null;
				}
			}

			public string Name
			{
				get { return name; }
			}
			public Inclusion Source
			{
				get { return source; }
			}

			#region IvcEventProperty Members

			/// <summary>
			/// There is no duplicate check, so a listener added twice is called twice.
			/// </summary>
			public void addListener(ref vcCOM.IvcEventPropertyListener listener)
			{
				listeners.Add(listener);
			}

			public void removeListener(ref vcCOM.IvcEventPropertyListener listener)
			{
				listeners.Remove(listener);
			}

			#endregion

			#region IvcEventPropertyListener Members

			public void notifySetupChanged(ref vcCOM.IvcProperty Property)
			{
				foreach (vcCOM.IvcEventPropertyListener listener in listeners)
				{
					// A new local for each listener means each one receives the wrapper, even if
					// an earlier listener changed its ref argument.
					vcCOM.IvcProperty _Property = this;
					listener.notifySetupChanged(ref _Property);
				}
			}

			public void notifyValueChanged(ref vcCOM.IvcProperty Property, object Value)
			{
				foreach (vcCOM.IvcEventPropertyListener listener in listeners)
				{
					vcCOM.IvcProperty _Property = this;
					listener.notifyValueChanged(ref _Property, Value);
				}
			}

			#endregion

			#region IvcGuiProperty Members

			public object GetHint(string Name)
			{
				if (property is vcCOMgui.IvcGuiProperty)
					return ((vcCOMgui.IvcGuiProperty)property).GetHint(Name);
				// Gives null when the underlying property has no GUI hints.
				return null;
			}

			public void SetHint(string Name, object Hint)
			{
				if (property is vcCOMgui.IvcGuiProperty)
					((vcCOMgui.IvcGuiProperty)property).SetHint(Name, Hint);
			}

			#endregion

			#region IvcProperty Members

			public bool CanCreateProperties
			{
				// A wrapper never creates, deletes or lists its own sub-properties. The delete and
				// create methods below refuse, or throw NotSupportedException.
				get { return false; }
			}

			public object ExtendedValue
			{
				get { return property.ExtendedValue; }
			}

			public int PropertyCount
			{
				get { return property.PropertyCount; }
			}

			public vcCOM.IvcPropertyList PropertyList
			{
				// Reports the composite, so code that reaches the owning list through the property
				// sees local names.
				get { return owner; }
			}

			public object Value
			{
				get
				{
					return property.Value;
				}
				set
				{
					property.Value = value;
				}
			}

			#endregion

			#region IvcPropertyList Members

			public bool canDeleteProperty(string Name)
			{
				return false;
			}

			public bool canSetProperty(string Name)
			{
				return property.canSetProperty(Name);
			}

			public void createProperty(string Name, object Value)
			{
				throw new NotSupportedException();
			}

			public void deleteProperty(string Name)
			{
				throw new NotSupportedException();
			}

			public object getProperty(string Name)
			{
				// "Name" gives the local name. Other entries such as "Writable" or "Type" come
				// from the underlying property.
				if (Name == "Name")
					return name;
				else
					return property.getProperty(Name);
			}

			public string getPropertyName(int Index)
			{
				return property.getPropertyName(Index);
			}

			public void setProperty(string Name, object Value)
			{
				// A rename gets the prefix added again: "Width" with prefix "Arm::" is written as
				// "Arm::Width". The map key is not changed here.
				if (Name == "Name")
					property.setProperty(Name, source.NameToSource((string)Value));
				else
					property.setProperty(Name, Value);
			}

			#endregion
		}
	}
}
