/*
 * Offers a property's value from the second column of its two-dimensional "Domain", read anew on
 * each access.
 */
namespace TelveVo.Radical.Properties
{
    internal class EnumerationPropertyModel : SetDomainPropertyModel
    {
        public EnumerationPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {
        }

        public override object SelectedValue
        {
            // The selection is read through ExtendedValue but written through Value.
            get { return this.ExtendedValue; }
            set { this.Value = value; }
        }

        public override object[] AllowedValues
        {
            get
            {
                // Domain must be a two-dimensional object array here, or the cast throws; a 3x2
                // domain yields its three column-1 entries.
                object[,] domain = (object[,])this.Property.getProperty("Domain");

                object[] values;
                int valueCount = domain.GetLength(0);
                values = new object[valueCount];
                for (int i = 0; i < valueCount; i++)
                {
                    values[i] = domain[i, 1];
                }
                return values;
            }
        }
    }
}
