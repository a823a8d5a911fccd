/*
 * Exposes a boolean property as Checked by casting the underlying value, and raises a Checked
 * notice after every value change so check-box bindings refresh too.
 */
namespace TelveVo.Radical.Properties
{
    internal class BooleanPropertyModel : PropertyModel
    {
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged("Checked");
        }

        public bool Checked 
        {
            get { return (bool)this.Value; }
            set { this.Value = value; }
        }

        public BooleanPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {

        }
    }
}
