using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelveVo.Validation
{
    /// <summary>
    /// Filters the list of components in a design-time
    /// dropdown box for a validator to contain only those
    /// that are a subset of a specified type.  The standard
    /// ValidationControlConverter allows any any object that is a
    /// IComponent.
    /// </summary>
	[ComVisible(false), DesignerCategory("Code")]
    public class ValidatableControlConverter : ReferenceConverter
    {
        public ValidatableControlConverter(Type type) : base(type) {}

        protected override bool IsValueAllowed(ITypeDescriptorContext context,
        object value)
        {
            // Only text boxes, list boxes, combo boxes and user controls, including their
            // subclasses, reach the designer dropdown; every other component is filtered out.
            return (
                value is TextBox ||
                value is ListBox ||
                value is ComboBox ||
                value is UserControl
                );
        }

    }
}
