/*
 * Builds a tree of property types. Each node holds a type and its parent, and SubItems makes child
 * nodes from the types accepted by the first parameter of the node's type. The full type string is
 * built at the root from the chain of nested types below it.
 */
using System.Collections.Generic;
using System.Linq;
using vcCOM;
using vcCOMcreate;

namespace TelveVo.Radical.Properties
{
	internal class PropertyTypeModel
	{
		private PropertyTypeModel parent;
		private vcCOM.IvcPropertyList2 propertyList;

		private vcCOMcreate.IvcPropertyType type;

		public PropertyTypeModel(PropertyTypeModel parent, IvcPropertyList2 propertyList, IvcPropertyType type)
		{
			this.parent = parent;
			this.type = type;
			this.propertyList = propertyList;
		}

		/// <summary>
		/// The list grows at the front on each level up. For root T, child A and grandchild B, B
		/// passes [B], A makes it [A, B], and T formats with [A, B].
		/// </summary>
		protected string GetTypeString(List<IvcPropertyType> parameters)
		{
			if (parent == null)
			{
				return type.GetTypeString(parameters.ToArray());
			}
			else
			{
				parameters.Insert(0, type);
				return parent.GetTypeString(parameters);
			}
		}

		public string BaseName
		{
			get { return type.Name; }
		}

		public string TypeString
		{
			get
			{
				if (parent == null)
					return type.GetTypeString(null);
				else
				{
					List<IvcPropertyType> parameters = new List<IvcPropertyType>();
					parameters.Add(type);
					return parent.GetTypeString(parameters);
				}
			}
		}

		public PropertyTypeModel[] SubItems
		{
			get
			{
				if (type.ParameterCount == 0)
					return new PropertyTypeModel[0];
				// Only the first parameter's accepted types become sub-items.
				object[] rawSubTypes = (object[])type.GetParameterTypes(0);
				PropertyTypeModel[] subTypes = new PropertyTypeModel[rawSubTypes.Length];
				for (int index = 0; index < rawSubTypes.Length; index++)
					subTypes[index] = new PropertyTypeModel(this, propertyList, (IvcPropertyType)rawSubTypes[index]);
				return subTypes;
			}
		}

		public IvcPropertyList2 PropertyList
		{
			get { return propertyList; }
		}
	}
}
