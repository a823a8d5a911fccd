/*
 * Converts a value to Visibility by parsing its string form as a boolean: true gives Visible,
 * false gives Collapsed, and anything that fails to parse, null included, falls through the empty
 * catch and stays Visible. ConvertBack hands the value back unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Reporting.Converters
{
    public class BooleanToHiddenVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility=Visibility.Visible;
            try
            {
                bool b = bool.Parse(value.ToString());
                if (b)
                    visibility = Visibility.Visible;
                else
                    visibility = Visibility.Collapsed;


            }
            catch (Exception)
            {
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
