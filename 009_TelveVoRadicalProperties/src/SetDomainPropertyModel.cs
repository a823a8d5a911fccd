/*
 * Base for properties chosen from a set of values, where subclasses supply the allowed values and
 * the selection. Every value change also raises SelectedValue, so selection bindings refresh along
 * with Value.
 */
using vcCOM;

namespace TelveVo.Radical.Properties
{
    internal abstract class SetDomainPropertyModel : PropertyModel
    {
        public abstract object SelectedValue { get; set; }
        public abstract object[] AllowedValues { get; }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged("SelectedValue");
        }

        protected SetDomainPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {
        }
    }
}
