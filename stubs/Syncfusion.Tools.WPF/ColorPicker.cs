// Stand-in for the paid WPF tools library's ColorPicker (not available here): a text box that shows
// the colour as #AARRGGBB on a swatch of that colour and takes a typed colour (name or hex). Only the
// members vcProperties calls: Color and ColorChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Tools.Controls
{
    public class ColorPicker : TextBox
    {
        public static readonly DependencyProperty ColorProperty =
                DependencyProperty.Register("Color", typeof(Color), typeof(ColorPicker),
                        new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        /// <summary>
        /// Raised after Color changed, with the picker as sender.
        /// </summary>
        public event PropertyChangedCallback ColorChanged;

        public ColorPicker()
        {
            Text = Colors.Black.ToString();
            Background = Brushes.Black;
            Foreground = Brushes.White;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color color = (Color)e.NewValue;
            picker.Background = new SolidColorBrush(color);
            picker.Foreground = new SolidColorBrush(color.R * 0.3 + color.G * 0.59 + color.B * 0.11 > 128 ? Colors.Black : Colors.White);
            if (picker.Text != color.ToString())
            {
                picker.Text = color.ToString();
            }
            if (picker.ColorChanged != null)
            {
                picker.ColorChanged(picker, e);
            }
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            try
            {
                Color = (Color)ColorConverter.ConvertFromString(Text);
            }
            catch (System.FormatException)
            {
                Text = Color.ToString();
            }
        }
    }
}
