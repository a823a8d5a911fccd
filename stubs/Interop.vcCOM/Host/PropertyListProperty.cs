// Stand-in for one property of the host application (the 3D host cannot be had here): a typed value
// with the attributes Name, Type, DomainType, Domain, Writable and Value, GUI hints and listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace vcCOM.Host
{
	public class Property : IvcEventProperty, vcCOMgui.IvcGuiProperty
	{
		private static readonly string[] attributes = { "Name", "Type", "DomainType", "Domain", "Writable", "Value" };

		private PropertyList owner;
		private string name;
		private string type;
		private object value;
		private string domainType;
		private object domain;
		private bool writable = true;
		private Dictionary<string, object> hints = new Dictionary<string, object>();
		private List<IvcEventPropertyListener> listeners = new List<IvcEventPropertyListener>();

		public Property(PropertyList owner, string type, string name, object value)
		{
			this.owner = owner;
			this.type = type;
			this.name = name;
			if (type == "PropertyList")
				this.value = value ?? new PropertyList();
			else
				this.value = ToType(value);
		}

		public string Name
		{
			get { return name; }
		}

		public IvcPropertyList PropertyList
		{
			get { return owner; }
		}

		public virtual object Value
		{
			get
			{
				// Arrays are handed out as copies, as they come through COM.
				Array array = value as Array;
				return array != null ? array.Clone() : value;
			}
			set
			{
				CheckWritable();
				this.value = ToType(value);
				NotifyValueChanged();
			}
		}

		/// <summary>
		/// An enumeration gives the label of its value; every other type its value.
		/// </summary>
		public virtual object ExtendedValue
		{
			get
			{
				object[,] table = domain as object[,];
				if (type.StartsWith("Enumeration") && table != null)
				{
					for (int i = 0; i < table.GetLength(0); i++)
					{
						if (Equals(table[i, 0], value))
							return table[i, 1];
					}
				}
				return Value;
			}
		}

		protected void CheckWritable()
		{
			if (!writable)
				throw new COMException("Property is read-only: " + name);
		}

		protected void NotifyValueChanged()
		{
			object newValue = Value;
			foreach (IvcEventPropertyListener listener in listeners.ToArray())
			{
				IvcProperty self = this;
				listener.notifyValueChanged(ref self, newValue);
			}
			if (owner != null)
				owner.OnPropertyValueChanged(name, newValue);
		}

		private void NotifySetupChanged()
		{
			foreach (IvcEventPropertyListener listener in listeners.ToArray())
			{
				IvcProperty self = this;
				listener.notifySetupChanged(ref self);
			}
		}

		/// <summary>
		/// Converts a value to the property's type; an enumeration also takes one of its labels.
		/// </summary>
		private object ToType(object v)
		{
			string baseType = type;
			if (type.StartsWith("Enumeration<") && type.EndsWith(">"))
			{
				baseType = type.Substring(12, type.Length - 13);
				object[,] table = domain as object[,];
				for (int i = 0; table != null && i < table.GetLength(0); i++)
				{
					if (Equals(table[i, 1], v))
						return table[i, 0];
				}
			}
			switch (baseType)
			{
				case "Integer":
					return Convert.ToInt32(v, CultureInfo.InvariantCulture);
				case "Real":
					return Convert.ToDouble(v, CultureInfo.InvariantCulture);
				case "Boolean":
					return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
				case "String":
					return Convert.ToString(v, CultureInfo.InvariantCulture);
				case "Vector":
					return ToDoubles(v, 4);
				case "Matrix":
					return ToDoubles(v, 6);
				default:
					return v;
			}
		}

		private static double[] ToDoubles(object v, int length)
		{
			double[] result = new double[length];
			Array source = v as Array;
			for (int i = 0; source != null && i < Math.Min(length, source.Length); i++)
				result[i] = Convert.ToDouble(source.GetValue(i), CultureInfo.InvariantCulture);
			return result;
		}

		internal virtual Property Clone(PropertyList newOwner)
		{
			PropertyList list = value as PropertyList;
			Property copy = new Property(newOwner, type, name, list != null ? list.Clone() : Value);
			CopySetupTo(copy);
			return copy;
		}

		protected void CopySetupTo(Property copy)
		{
			copy.domainType = domainType;
			copy.domain = domain;
			copy.writable = writable;
			copy.hints = new Dictionary<string, object>(hints);
		}

		#region IvcPropertyList: the property's attributes

		public int PropertyCount
		{
			get { return attributes.Length; }
		}

		public string getPropertyName(int Index)
		{
			return attributes[Index];
		}

		public object getProperty(string Name)
		{
			switch (Name)
			{
				case "Name": return name;
				case "Type": return type;
				case "DomainType": return domainType;
				case "Domain": return domain;
				case "Writable": return writable;
				case "Value": return Value;
				default: throw new COMException("No such attribute: " + Name);
			}
		}

		public void setProperty(string Name, object Value)
		{
			switch (Name)
			{
				case "Name": name = (string)Value; break;
				case "DomainType": domainType = (string)Value; break;
				case "Domain": domain = Value; break;
				case "Writable": writable = (bool)Value; break;
				case "Value": this.Value = Value; return;
				default: throw new COMException("Attribute cannot be set: " + Name);
			}
			NotifySetupChanged();
		}

		public bool CanCreateProperties
		{
			get { return false; }
		}

		public bool canDeleteProperty(string Name)
		{
			return false;
		}

		public bool canSetProperty(string Name)
		{
			if (Name == "Value")
				return writable;
			return Name == "Name" || Name == "DomainType" || Name == "Domain" || Name == "Writable";
		}

		public void createProperty(string Name, object Value)
		{
			throw new COMException("A property has no sub-properties.");
		}

		public void deleteProperty(string Name)
		{
			throw new COMException("A property has no sub-properties.");
		}

		#endregion

		#region IvcEventProperty

		public void addListener(ref IvcEventPropertyListener listener)
		{
			listeners.Add(listener);
		}

		public void removeListener(ref IvcEventPropertyListener listener)
		{
			listeners.Remove(listener);
		}

		#endregion

		#region IvcGuiProperty

		public object GetHint(string Name)
		{
			object hint;
			return hints.TryGetValue(Name, out hint) ? hint : null;
		}

		public void SetHint(string Name, object Hint)
		{
			hints[Name] = Hint;
		}

		#endregion
	}
}
