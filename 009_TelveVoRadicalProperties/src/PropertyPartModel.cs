/*
 * Base for child rows that edit one part of a property's value. Each part is parented to the
 * property row, shares its read-only state, cannot be deleted, and hears through
 * OnPropertyValueChanged whenever the property raises a Value notice.
 */
using System;
using System.ComponentModel;

namespace TelveVo.Radical.Properties
{
    internal abstract class PropertyPartModel : SimpleEditModel
    {
        private PropertyModel propertyModel;

        protected PropertyModel Property { get { return this.propertyModel; } }

        protected PropertyPartModel(PropertyModel propertyModel)
            : base(propertyModel, false)
        {
            this.propertyModel = propertyModel;
            this.propertyModel.PropertyChanged += new PropertyChangedEventHandler(propertyModel_PropertyChanged);
        }

        void propertyModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value notices are forwarded; Name, ExtendedValue or subclass notices such as
            // StringValue are ignored here.
            if (e.PropertyName == "Value")
            {
                OnPropertyValueChanged();
            }
        }

        public override bool IsReadOnly
        {
            get { return this.propertyModel.IsReadOnly; }
        }

        /// <summary>
        /// Empty by default, so parts that show no value need not override it.
        /// </summary>
        protected virtual void OnPropertyValueChanged()
        { }

        public override bool IsDeletable
        {
            get { return false; }
        }

        public override void Delete()
        {
            // Always throws, matching IsDeletable, which is always false.
            throw new InvalidOperationException(Properties.Resources.ErrorCannotDeletePropertyPart);
        }
    }
}
