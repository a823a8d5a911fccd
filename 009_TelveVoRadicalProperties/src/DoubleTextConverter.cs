using System;
using System.Globalization;
using System.Windows.Data;

namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Used by PropertyGrid.xaml: the vector and matrix part editors hand their text back as a
    /// double, the type their Value setters unbox.
    /// </summary>
    internal class DoubleTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number;
            // Text that is no number leaves the part as it was.
            if (double.TryParse((string)value, NumberStyles.Float, culture, out number))
            {
                return number;
            }
            return Binding.DoNothing;
        }
    }
}
