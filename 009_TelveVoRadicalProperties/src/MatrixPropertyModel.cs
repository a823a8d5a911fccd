/*
 * Shows a six-element double array property as a composite row with a bracketed summary and, once
 * expanded, one child row per element named X, Y, Z, A, B and C. Each child reads its element from
 * the parent's current value, and writes by changing that one element and assigning the whole
 * array back to the parent. The parent's Value notice then reaches every child, so sibling rows
 * refresh after any write.
 */
namespace TelveVo.Radical.Properties
{
    internal class MatrixPropertyModel : CompositePropertyModel
    {
        /// <summary>
        /// Member values double as array indexes, so their order must match the layout of the
        /// stored array.
        /// </summary>
        enum MatrixPart
        {
            X = 0,
            Y = 1,
            Z = 2,
            A = 3,
            B = 4,
            C = 5
        }

        public override string StringValue
        {
            get
            {
                double[] matrix = (double[])this.Value;
                // Needs at least six elements; a value {1,2,3,0,0,90} reads "[X:1, Y:2, Z:3, A:0,
                // B:0, C:90]".
                return string.Format("[X:{0}, Y:{1}, Z:{2}, A:{3}, B:{4}, C:{5}]", matrix[0], matrix[1], matrix[2], matrix[3], matrix[4], matrix[5]);
            }
        }

        protected override void LoadChildren()
        {
            this.Children.Add(new MatrixPartModel(this, MatrixPart.X));
            this.Children.Add(new MatrixPartModel(this, MatrixPart.Y));
            this.Children.Add(new MatrixPartModel(this, MatrixPart.Z));
            this.Children.Add(new MatrixPartModel(this, MatrixPart.A));
            this.Children.Add(new MatrixPartModel(this, MatrixPart.B));
            this.Children.Add(new MatrixPartModel(this, MatrixPart.C));
        }

        public MatrixPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {

        }

        class MatrixPartModel : PropertyPartModel
        {
            MatrixPart part;

            public MatrixPartModel(MatrixPropertyModel property, MatrixPart part)
                : base(property)
            {
                this.part = part;
            }

            public override string Name
            {
                // The row name is the enum member name, such as "X".
                get { return this.part.ToString(); }
            }

            public override object Value
            {
                get
                {
                    double[] matrix = (double[])this.Property.Value;
                    return matrix[(int)part];
                }

                set
                {
                    // The value must be a boxed double; any other type throws InvalidCastException
                    // on unboxing.
                    double newValue = (double)value;
                    double[] matrix = (double[])this.Property.Value;
                    matrix[(int)part] = newValue;
                    // Assigning through PropertyModel.Value writes the property and raises Value,
                    // which PropertyPartModel forwards to every part.
                    this.Property.Value = matrix;
                }
            }

            protected override void OnPropertyValueChanged()
            {
                base.OnPropertyValueChanged();
                // Raised so each part's row reads its element again whenever the parent's Value
                // changes, including writes made by sibling parts.
                OnPropertyChanged("Value");
            }
        }
    }
}
