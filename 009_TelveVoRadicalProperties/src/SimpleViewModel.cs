using System.Windows;

namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Base class for property editors. Handles editing of names and values.
    /// </summary>
    internal abstract class SimpleViewModel : PropertyTreeViewModel
    {
        /// <summary>
        /// Get the name of the object to edit.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Get a string that summarizes the value.
        /// </summary>
        public abstract string Summary
        {
            get;
        }

        /// <summary>
        /// Hides the delete action for the row when false.
        /// </summary>
        public abstract bool IsDeletable { get; }

        /// <summary>
        /// Callers check IsDeletable first; implementations may throw when deletion is not allowed.
        /// </summary>
        public abstract void Delete();

        protected SimpleViewModel(PropertyTreeViewModel parent, bool lazyLoad)
            : base(parent, lazyLoad)
        {
        }

        protected SimpleViewModel(PropertyTreeViewModel parent)
            : base(parent, false)
        {
        }
    }
}
