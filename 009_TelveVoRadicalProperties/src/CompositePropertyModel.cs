/*
 * Base for properties shown as expandable rows: children load lazily through the true lazyLoad
 * flag, each subclass supplies a one-line StringValue, and value changes refresh it.
 */
namespace TelveVo.Radical.Properties
{
    internal abstract class CompositePropertyModel : PropertyModel
    {
        protected CompositePropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property, true)
        {
        }

        public abstract string StringValue { get; }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged("StringValue");
        }

        /// <summary>
        /// Re-declared abstract so every subclass must build its own child rows.
        /// </summary>
        protected abstract override void LoadChildren();
    }
}
