/*
 * Presents a property holding a double array as a WPF Color, converting through MaterialModel both
 * ways. Each value change also raises Color, and writes always store a fourth element of 1.0.
 */
using System.Windows.Media;

namespace TelveVo.Radical.Properties
{
    internal class ColorPropertyModel : PropertyModel
    {
        public ColorPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
            : base(parent, property)
        {

        }

        public Color Color
        {
            get { return MaterialModel.ArrayToColor((double[])this.Value); }
            set { this.Value = MaterialModel.ColorToArray(value); }
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged("Color");
        }
    }
}
