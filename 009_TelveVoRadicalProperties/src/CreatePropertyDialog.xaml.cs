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
    }
}
