using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;

namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Interaction logic for CreatePropertyDialog.xaml
    /// </summary>

    public partial class CreatePropertyDialog : Window
    {
        public CreatePropertyDialog()
        {
            // The layout comes from the matching XAML file.
            InitializeComponent();
        }

        /// <summary>
        /// The name typed for the new property.
        /// </summary>
        public string PropertyName
        {
            get { return nameBox.Text; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
