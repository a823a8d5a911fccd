/*
 * Shows one bill-of-materials report in a WPF window, with a property grid that edits the report
 * object and a grid bound to the report's DataTable. The constructor wires everything through
 * InitReportForm first, so Report is set before the table is bound. The window then hears value
 * changes of the report object through the listener interface. When it closes, it hands its size
 * and position back to the ReportItem, which reuses them for the next window. Saving and
 * publishing both write the same table through Exporters, choosing the format either by file
 * extension or by a type name.
 */
using System;
using vcCOM;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.IO;

using System.Windows.Forms;
using TelveVo.Radical.Reports;
using TelveVo.Radical.Properties;

namespace Reporting
{
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class BomWindow : Window, IBaseReportWindow, vcCOM.IvcPropertyListListener, IWin32Window
    {
        TelveVo.Radical.Reports.ReportItem Report;
        /// <summary>
        /// Holds this window as the listener, because addListener takes its argument by ref and so
        /// needs a variable to pass.
        /// </summary>
        vcCOM.IvcPropertyListListener Listener;
        
        public Window GetWindow()
        {
            return this;
        }

        public void SetSize(double width, double height, double left, double top)
        {
            this.Width = width;
            this.Height = height;
            this.Left = left;
            this.Top = top;
        }

        public void SetVisibility(bool visible)
        {
            if (visible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public BomWindow(string name, TelveVo.Radical.Reports.ReportItem report, bool visible)
        {
            InitializeComponent();
            InitReportForm(report, PropertyGrid);
            this.Title = "BOM \"" + name + "\"";
            DataGrid.DataSource = Report.GetTable();
            if (visible)
                SetVisibility(true);
        }

        void InitReportForm(TelveVo.Radical.Reports.ReportItem report, TelveVo.Radical.Properties.PropertyGrid grid)
        {
            Report = report;
            Report.GetTable();

            grid.PropertyList = (vcCOM.IvcPropertyList2)Report.GetReportObject();
            this.Listener = this;
            vcCOM.IvcEventPropertyList ms = Report.GetReportObject() as vcCOM.IvcEventPropertyList;
            try
            {
                // If the report object lacks IvcEventPropertyList, ms is null and this call
                // throws; the exception is only written to the console, and the window still opens
                // without change notifications.
                ms.addListener(ref Listener);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Closing passes the current geometry to the ReportItem through FormClosing; the
            // visibility handler forwards to ReportVisibilityChanged.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(ReportWindow_IsVisibleChanged);
            Closing += new System.ComponentModel.CancelEventHandler(ReportWindow_Closing);
        }

        void ShowFormModeless()
        {
            Form form = new Form();
            form.Show(this);
        }
        
        /// <summary>
        /// Gives the WPF window a Win32 handle so it can own WinForms windows, such as the save
        /// dialog below.
        /// </summary>
        public System.IntPtr Handle 
        {
            get
            {
                return new System.Windows.Interop.WindowInteropHelper(this).Handle;
            }
        }

        #region IvcPropertyListListener Members

        public void notifyPropertyCreated(string name)
        {
        }

        public void notifyPropertyDeleted(string name)
        {
        }

        public void notifyPropertyValueChanged(string name, object value)
        {
            ReportPropertyValueChanged(name, value);
        }
        #endregion

        /// <summary>
        /// Runs as the window starts to close; the ReportItem records the geometry and drops its
        /// reference, so the next show builds a new window in the same place.
        /// </summary>
        void ReportWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Report.FormClosing(this.Width, this.Height, this.Left, this.Top);
        }

        void ReportWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ReportVisibilityChanged(this.IsVisible);
        }
        #region IBaseReportWindow Members
        
        public void ReportPropertyValueChanged(string name, object value)
        {
        }

        public void ReportVisibilityChanged(bool visible)
        {
        }

        public void ReportDataClearAll()
        {
        }

        public void ReportDataClear()
        {
        }

        public void ReportBeginConfig()
        {

        }

        public void ReportEndConfig()
        {
        }

        public void ReportDataUpdated(int column, int row)
        {
        }

        /// <summary>
        /// Only the type names csv and excel produce output, and any other type is ignored; unlike
        /// AutoExport, the format comes from the type and not from the file extension.
        /// </summary>
        public void ReportPublish(string type, string uri)
        {
            if (type == "csv")
            {
                Exporters.ExportCsv(Report.GetTable(), uri);
            }
            if (type == "excel")
            {
                Exporters.ExportExcel(Report.GetTable(), uri);
            }
        }
        #endregion

        /// <summary>
        /// Lower-cases the extension first, so that "Report.XLS" still matches ".xls"; an
        /// unrecognised extension writes nothing. The .xsd and .xml cases export the table's
        /// DataSet rather than the table alone.
        /// </summary>
        void AutoExport(string uri)
        {
            string ext = Exporters.GetExtension(uri);
            ext = ext.ToLower();
            switch (ext)
            {
                case ".csv":
                    Exporters.ExportCsv(Report.GetTable(), uri);
                    break;
                case ".xls":
                    Exporters.ExportExcel(Report.GetTable(), uri);
                    break;
                case ".xsd":
                    Exporters.ExportSchema(Report.GetTable().DataSet, uri);
                    break;
                case ".xml":
                    Exporters.ExportData(Report.GetTable().DataSet, uri);
                    break;
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = ("Excel table (*.xls)|*.xls|Csv File (*.csv)|*.csv|Report Data Schema (*.xsd)|*.xsd|Report Data and Schema (*.xml)|*.xml");
            // The name is cleared first so that a cancelled dialog, which leaves it empty, can be
            // told apart from a chosen file.
            dialog.FileName = "";
            dialog.ShowDialog(this);
            if (dialog.FileName != "")
            {
                AutoExport(dialog.FileName);
            }
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Flips the report object's Refresh flag; the cast assumes the stored value is a bool.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            bool refresh = (bool)Report.GetReportObject().getProperty("Refresh");
            refresh = !refresh;
            Report.GetReportObject().setProperty("Refresh", refresh);
        }
    }
}
