/*
 * Shows a property whose extended value is a nested property list as an expandable row summarised
 * by that list's property count. On first expansion each nested property gets a child row from
 * TopLevelPropertyListModel.CreatePropertyModel.
 */
namespace TelveVo.Radical.Properties
{
    internal class PropertyListPropertyModel : CompositePropertyModel
    {
        public override string StringValue
        {
            get
            {
                // ExtendedValue must be a property list here, or the cast throws.
                return string.Format(Properties.Resources.PropertyListPropertySummary, ((vcCOM.IvcPropertyList2)this.ExtendedValue).PropertyCount);
            }
        }

        public PropertyListPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {

        }

        protected override void LoadChildren()
        {
            vcCOM.IvcPropertyList2 subPropertyList = (vcCOM.IvcPropertyList2)this.ExtendedValue;
            int propertyCount = subPropertyList.PropertyCount;
            for (int i = 0; i < propertyCount; i++)
            {
                // Each name is read by index and then used to fetch the property, so children
                // appear in the list's index order.
                string name = subPropertyList.getPropertyName(i);
                vcCOM.IvcProperty property = subPropertyList.getPropertyObject(name);

                this.Children.Add(TopLevelPropertyListModel.CreatePropertyModel(this, property));
            }
        }
    }
}
