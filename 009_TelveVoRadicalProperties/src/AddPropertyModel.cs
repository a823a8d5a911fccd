/*
 * Builds an editor row listing the property types that a property list can create, wrapping each
 * in a PropertyTypeModel. The list's capabilities are queried on every read of Types, so the
 * result follows the list's current state.
 */
using TelveVo.Radical.Properties;

namespace TelveVo.Radical.Properties
{
    internal class AddPropertyModel : EditorModel
    {
        vcCOM.IvcPropertyList2 propertyList;

        public AddPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcPropertyList2 propertyList)
            : base(parent)
        {
            this.propertyList = propertyList;
        }

        public PropertyTypeModel[] Types
        {
            get
            {
                vcCOMcreate.IvcPropertyListCapabilities capabilities =
                    this.propertyList as vcCOMcreate.IvcPropertyListCapabilities;
                // A list that does not expose capabilities yields an empty array rather than null,
                // so a binding simply shows no entries.
                if (capabilities == null)
                {
                    return new PropertyTypeModel[0];
                }
                object[] propertyTypes = (object[])capabilities.CreatablePropertyTypes;
                PropertyTypeModel[] types = new PropertyTypeModel[propertyTypes.Length];
                for (int i = 0; i < propertyTypes.Length; i++)
                {
                    // Each type model gets a null parent and the same property list; the element
                    // cast throws InvalidCastException if an entry is not a property type.
                    types[i] = new PropertyTypeModel(null, this.propertyList, (vcCOMcreate.IvcPropertyType)propertyTypes[i]);
                }
                return types;
            }
        }
    }
}
