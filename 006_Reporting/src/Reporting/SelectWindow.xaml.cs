/*
 * Shows a window listing the owner's reports of one type and records the name of the one the user
 * picks. The constructor copies the matching items into Items, which the list reaches through
 * AllReports once DataContext is set; SelectedReport starts empty, follows each selection, and
 * Cancel resets it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using TelveVo.Radical.Reports;


namespace Reporting
{
    /// <summary>
    /// Interaction logic for SelectWindow.xaml
    /// </summary>
    [ComVisible(false)]
    public partial class SelectWindow : Window
    {
        ObservableCollection<ReportItem> Items;
        IReporting ReportOwner;
        public string SelectedReport;
        public SelectWindow(string name, string type, IReporting owner)
        {
            InitializeComponent();
            ReportOwner = owner;
            Title = name;
            SelectedReport = "";
            Items = new ObservableCollection<ReportItem>();

            // The cast assumes GetReportList returns an ObservableCollection of ReportItem; any
            // other type throws.
            ObservableCollection<ReportItem> items
                = (ObservableCollection<ReportItem>)ReportOwner.GetReportList();

            foreach (ReportItem ri in items)
            {
                if (ri.GetReportType() == type)
                    Items.Add(ri);
            }
            Reports.DataContext = this;
        }
        public ObservableCollection<ReportItem> AllReports
        {
            get
            {
                return Items;
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            if (e.AddedItems.Count == 0)
                return;
            ReportItem it = (ReportItem)e.AddedItems[0];
            SelectedReport = it.Name;                       
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel clears any earlier choice, so the caller reads an empty name after the window
            // closes.
            SelectedReport = "";
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
