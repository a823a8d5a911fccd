// Stand-in for the host application's scene objects (the 3D host cannot be had here): the plain
// property list under the application, components, features, geometry and materials. Each object
// has a fixed set of named properties; reading or setting an unknown one throws, as in the host.
using System;
using System.Collections.Generic;

namespace vcCOM.Scene
{
	public class PropertyBag : IvcPropertyList
	{
		private readonly List<string> names = new List<string>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		protected PropertyBag(params object[] namesAndValues)
		{
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				names.Add((string)namesAndValues[i]);
				values[(string)namesAndValues[i]] = namesAndValues[i + 1];
			}
		}

		public int PropertyCount
		{
			get { return names.Count; }
		}

		public string getPropertyName(int Index)
		{
			return names[Index];
		}

		public object getProperty(string Name)
		{
			lock (values)
			{
				if (!values.ContainsKey(Name))
					throw new ArgumentException("No property " + Name);
				return values[Name];
			}
		}

		public virtual void setProperty(string Name, object Value)
		{
			lock (values)
			{
				if (!values.ContainsKey(Name))
					throw new ArgumentException("No property " + Name);
				values[Name] = Value;
			}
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
			return values.ContainsKey(Name);
		}

		public void createProperty(string Name, object Value)
		{
			throw new NotSupportedException("Fixed property list");
		}

		public void deleteProperty(string Name)
		{
			throw new NotSupportedException("Fixed property list");
		}
	}
}
