/*
 * Wraps a button-type property for the property tree: the caption comes from its "Name" entry, it
 * is enabled while its "Writable" entry is true, and pressing it writes 1 to its value.
 */
using System;

namespace TelveVo.Radical.Properties
{
	class ButtonPropertyModel : SimpleViewModel
	{
		private vcCOM.IvcProperty buttonProperty;

		public ButtonPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
			: base(parent, false)
		{
			this.buttonProperty = property;
		}

		public string Caption
		{
			get { return (string)buttonProperty.getProperty("Name"); }
		}

		public void Press()
		{
			// The value 1 is written on each press, so a press registers even when the value is
			// already 1.
			buttonProperty.Value = 1;
		}

		public bool IsEnabled
		{
			get { return (bool)buttonProperty.getProperty("Writable"); }
		}

		#region IPropertyModel Members

		public override string Name
		{
			get { return ""; }
		}

		public override string Summary
		{
			get { return ""; }
		}

		public override bool IsDeletable
		{
			get { return AllowPropertyEdit && buttonProperty.PropertyList.canDeleteProperty(Caption); }
		}

		public override bool IsHeader
		{
			// A button that is not writable is shown as a header row rather than a pressable one.
			get { return !IsEnabled; }
		}

		public override void Delete()
		{
			if (!IsDeletable)
				throw new InvalidOperationException(Properties.Resources.ErrorCannotDeleteProperty);

			// The caption is the key used in the owning list, so deletion goes through the list
			// and not the property.
			buttonProperty.PropertyList.deleteProperty(Caption);
		}
		#endregion
	}
}
