namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Base class for single-value properties.
    /// </summary>
    internal abstract class SimpleEditModel : SimpleViewModel
    {
        /// <summary>
        /// Actual value.
        /// </summary>
        public abstract object Value { get; set; }
        /// <summary>
        /// Tell if editing is possible regarding current editing mode.
        /// </summary>
        public abstract bool IsReadOnly { get; }

        /// <summary>
        /// Value formated as a string. Useful to display a value when doing lazy loading of children.
        /// </summary>
        public override string Summary
        {
            get
            {
                // Throws when Value is null; derived types with a null value need their own
                // Summary.
                return Value.ToString();
            }
        }

        protected SimpleEditModel(PropertyTreeViewModel parent, bool lazyLoad)
            : base(parent, lazyLoad)
        {
        }

        protected SimpleEditModel(PropertyTreeViewModel parent)
            : base(parent, false)
        {

        }
    }
}
