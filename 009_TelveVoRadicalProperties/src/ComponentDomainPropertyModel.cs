/*
 * Lets a property's value be picked from its "Domain", which is read again on every AllowedValues
 * access. A two-dimensional domain contributes its first column; a one-dimensional array is
 * returned as is, and any other form gives null.
 */
using System.Linq;
using vcCOM;

namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Property whose value is selected from its domain.
    /// </summary>
    internal class ComponentDomainPropertyModel : SetDomainPropertyModel
    {
        /// <summary>
        /// Initialize a new instance of ComponentDomainPropertyModel class.
        /// </summary>
        /// <param name="property">Property associated with this class.</param>
        public ComponentDomainPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {
        }

        public override object SelectedValue { get { return this.Value; } set { this.Value = value; } }

        public override object[] AllowedValues
        {
            get
            {
                object domain = this.Property.getProperty("Domain");
                object[] values = domain as object[];
                object[,] domain2d = domain as object[,];
                if (domain2d != null)
                {
                    int valueCount = domain2d.GetLength(0);
                    values = new object[valueCount];
                    for (int i = 0; i < valueCount; i++)
                    {
                        // Only column 0 of each row is kept, so a 3x2 domain yields three values;
                        // EnumerationPropertyModel reads column 1 instead.
                        values[i] = domain2d[i, 0];
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Raises only SelectedValue; unlike OnValueChanged it does not raise Value or
        /// ExtendedValue and does not touch the property.
        /// </summary>
        public void UpdateProperty()
        {
            this.OnPropertyChanged("SelectedValue");
        }
    }
}
