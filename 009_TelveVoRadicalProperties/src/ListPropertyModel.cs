/*
 * Shows a list property as a composite row summarised by its value count, formatted with the
 * ListPropertySummary resource.
 */
using System.Windows;

namespace TelveVo.Radical.Properties
{
    internal class ListPropertyModel : CompositePropertyModel
    {
        /// <summary>
        /// Kept with its list type so ValueCount is reachable without casting the base property.
        /// </summary>
        private vcCOM.IvcListProperty listProperty;

        public ListPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcListProperty listProperty)
            : base(parent, listProperty)
        {
            this.listProperty = listProperty;
        }

        protected override void LoadChildren()
        {
            int propertyCount = this.listProperty.ValueCount;

            for (int i = 0; i < propertyCount; i++)
            {

            }
        }

        public override string StringValue
        {
            get
            {
                // The count is read on each call, so the summary follows the list whenever
                // StringValue is re-raised after a value change.
                return string.Format(Properties.Resources.ListPropertySummary, this.listProperty.ValueCount);
            }
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
        }
    }
}
