/*
 * Shows a list of property lists as a node: each list entry becomes a child made from its property
 * list and template. When the property is writable, an add-item child comes first. A value change
 * tears down and reloads all children.
 */
using System;
using vcCOM;

namespace TelveVo.Radical.Properties
{
	internal class PropertyListListPropertyModel : CompositePropertyModel
	{
		public vcCOM.IvcPropertyListListProperty SchemeProperty
		{
			get { return (vcCOM.IvcPropertyListListProperty)Property; }
		}

		public override string StringValue
		{
			get
			{
				return string.Format(Properties.Resources.ListPropertySummary, SchemeProperty.ValueCount);
			}
		}

		public PropertyListListPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcPropertyListListProperty schemeProperty)
			: base(parent, schemeProperty)
		{

		}

		protected override void LoadChildren()
		{
			if ((bool)SchemeProperty.getProperty("Writable"))
			{
				Children.Add(new AddSchemeItemModel(this));
			}

			int countValues = SchemeProperty.ValueCount;
			for (int index = 0; index < countValues; index++)
			{
				// Each entry's extended value is its property list, and the template is looked up
				// from that list.
				vcCOM.IvcPropertyList2 listItemProperties = (vcCOM.IvcPropertyList2)SchemeProperty.GetExtendedValueAt(index);
				vcCOM.IvcPropertyListTemplate listItemTemplate = SchemeProperty.GetTemplateFromValue(listItemProperties);
				Children.Add(new SchemeItemModel(this, listItemProperties, listItemTemplate) { Index = index });
			}
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			OnPropertyChanged("StringValue");

			// Old children are detached before the list is cleared, then the children are rebuilt
			// from the current entries.
			foreach (var child in Children)
				child.DetachTree();
			Children.Clear();
			LoadChildren();
		}
	}
}
