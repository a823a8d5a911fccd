/*
 * Wraps one COM property as a tree row: it caches the name, reads and writes the value on the
 * property, and registers itself as a listener when the property supports events. Each write sets
 * an ignore flag for its duration, so setup notices during the write do not reread the name, and
 * value notices handled on the dispatcher thread during the write do not raise a second change.
 * Listener callbacks from other threads are queued to the row's dispatcher. DetachItem removes the
 * listener, and Delete removes the property from its owning list.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Basic handling of property, including name change handling.
    /// </summary>
    internal class PropertyModel : SimpleEditModel, vcCOM.IvcEventPropertyListener
    {
        private string name;
        private vcCOM.IvcProperty property;
        /// <summary>
        /// True only while a Value or ExtendedValue write is running; notices checked during that
        /// time are dropped.
        /// </summary>
        private bool ignore;

        /// <summary>
        /// Initialize a new instance of Property class.
        /// </summary>
        /// <param name="property">Property associated with this class.</param>
        protected PropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property, bool lazyLoad)
            : base(parent, lazyLoad)
        {
            // This constructor lets subclasses choose lazy loading, while the public one always
            // loads eagerly.
            this.name = (string)property.getProperty("Name");
            this.property = property;
            this.ignore = false;
            vcCOM.IvcEventProperty eventProperty = property as vcCOM.IvcEventProperty;
            if (eventProperty != null)
            {
                vcCOM.IvcEventPropertyListener listener = this;
                // addListener takes the listener by ref, and DetachItem removes the same object,
                // so the registration lasts until the tree is detached.
                eventProperty.addListener(ref listener);
            }
        }

        public PropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, false)
        {
            this.name = (string)property.getProperty("Name");
            this.property = property;
            vcCOM.IvcEventProperty eventProperty = property as vcCOM.IvcEventProperty;
            if (eventProperty != null)
            {
                vcCOM.IvcEventPropertyListener listener = this;
                eventProperty.addListener(ref listener);
            }
        }

        public override string Name { get { return this.name; } }

        public override object Value
        {
            get { return this.property.Value; }
            set
            {
                ignore = true;
                try
                {
                    this.property.Value = value;
                    // Runs only after the write succeeds; if the write throws, no change is raised
                    // and finally still clears ignore.
                    OnValueChanged();
                }
                finally
                {
                    ignore = false;
                }
            }
        }

        public object ExtendedValue
        {
            get { return this.property.ExtendedValue; }
            set
            {
                ignore = true;
                try
                {
                    this.property.Value = value;
                    OnValueChanged();
                }
                finally
                {
                    ignore = false;
                }
            }
        }

        protected vcCOM.IvcProperty Property { get { return property; } }

        public override bool IsReadOnly
        {
            get
            {
                // Editability is queried on each read, so it follows the property's current state.
                return !this.property.canSetProperty("Value");
            }
        }

        protected override void DetachItem()
        {
            base.DetachItem();
            try
            {
                // Children are detached before this item, so a COMException escaping here would
                // stop detaching the rest of the tree.
                vcCOM.IvcEventProperty eventProperty = this.property as vcCOM.IvcEventProperty;
                if (eventProperty != null)
                {
                    vcCOM.IvcEventPropertyListener listener = this;
                    eventProperty.removeListener(ref listener);
                }
            }
            catch (COMException)
            {
                // ignore if event property is already removed.
            }
        }

        public void notifySetupChanged(ref vcCOM.IvcProperty Property)
        {
            if (!ignore)
            {
                // The name is reread from the wrapped property rather than from the callback
                // argument.
                this.name = (string)property.getProperty("Name");
                OnPropertyChanged("Name");
            }
        }

        delegate void ValueChangedHandler();

        public void notifyValueChanged(ref vcCOM.IvcProperty Property, object Value)
        {
            // On the row's own thread the notice runs at once; otherwise it is queued, and ignore
            // is tested when it runs, not when it arrived.
            if (this.Dispatcher.CheckAccess())
            {
                doValueChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ValueChangedHandler(doValueChanged));
            }
        }

        private void doValueChanged()
        {
            if (!ignore)
            {
                OnValueChanged();
            }
        }

        protected virtual void OnValueChanged()
        {
            // Both names are raised because both read the same property; subclasses add their own
            // names after calling base.
            OnPropertyChanged("Value");
            OnPropertyChanged("ExtendedValue");
        }

        public override bool IsDeletable
        {
            // Deletion needs editing allowed for the tree, inherited through the parents, and the
            // list's consent for this name.
            get { return this.AllowPropertyEdit && this.property.PropertyList.canDeleteProperty(this.Name); }
        }

        public override void Delete()
        {
            if (!IsDeletable)
            {
                // Checked again so that a direct call on a property that cannot be deleted throws
                // InvalidOperationException before deleteProperty is reached.
                throw new InvalidOperationException(Properties.Resources.ErrorCannotDeleteProperty);
            }
            this.property.PropertyList.deleteProperty(this.Name);
        }

    }
}
