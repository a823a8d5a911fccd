/*
 * Hosts one report as a window that shows its data table in a grid and draws it with a BaseChart
 * subclass picked from the "Chart" category's ChartType property. The window registers itself as a
 * listener on the report object and on each category list, so property changes arrive through
 * notifyPropertyValueChanged and are passed to ChartObject. The host drives the chart through the
 * Report* methods: ReportBeginConfig, then data updates, then ReportEndConfig. The task-pane
 * handlers choose which property list the PropertyGrid edits. A ReportModel in DataContext holds
 * the pane icon index and the Gantt option visibility. Saving, printing, copying and publishing go
 * through Exporters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using TelveVo.Radical.Properties;
using vcCOM;
using System.Data;
using TelveVo.Radical.Reports;
using Syncfusion.Windows.Forms.Chart;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Reporting
{
    [ComVisible(false)]
    public partial class ReportWindow : Window, IBaseReportWindow, INotifyPropertyChanged, IvcPropertyListListener, System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Source of the data table, category property lists and application; it is assigned in
        /// InitReportForm, which the constructor calls before anything else reads it.
        /// </summary>
        ReportItem              Report;
        /// <summary>
        /// Holds this window typed as the listener interface, because addListener takes the
        /// listener by ref and needs a variable rather than `this`.
        /// </summary>
        IvcPropertyListListener Listener;
        /// <summary>
        /// Current chart implementation; UpdateChartType replaces it whenever the ChartType
        /// property names a different kind of chart.
        /// </summary>
        BaseChart               ChartObject;

        public Window GetWindow()
        {
            return this;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged implementation

        #region public getters/setters

        /// <summary>
        /// Applies the saved geometry. The chart is only shown when both dimensions are positive,
        /// so a zero or negative size leaves it hidden.
        /// </summary>
        public void SetSize(double width, double height, double left, double top)
        {
            Width = width;
            Height = height;
            Left = left;
            Top = top;
            if (ChartObject != null)
                if (width > 0 && height > 0)
                    ChartObject.ShowChart(true);
        }

        /// <summary>
        /// On show, the chart is made visible before the window appears. On hide, the window goes
        /// first, then the chart, and the property grid is detached so it stops editing a list
        /// while the window is hidden.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            if (visible == true)
            {
                if (ChartObject != null)
                    ChartObject.ShowChart(visible);
                Show();
            }
            else
            {
                Hide();
                if (ChartObject != null)
                    ChartObject.ShowChart(visible);
                PropertyGrid.PropertyList = null;
            }
        }

        #endregion 

        /// <summary>
        /// The order of steps matters. InitReportForm sets Report, which every later line reads.
        /// InitChart creates ChartObject before the data model is built. TaskChartType_Click runs
        /// while DataContext is still unset, so its SetPropertyPaneIcon call does nothing, which is
        /// why the icon index 1 is set on the model directly. UpdateGanttOptionStatus runs after
        /// DataContext is assigned so that it finds the model.
        /// </summary>
        public ReportWindow(string name, ReportItem report, bool visible)
        {
            InitializeComponent();
            
            InitReportForm(report, PropertyGrid);
            Title = "Chart \"" + name + "\"";
            DataGrid.DataSource = Report.GetTable();
            InitChart();

            PropertyGrid.Application = Report.Application;
            ReportModel dataModel = new ReportModel("", (IvcPropertyList2)Report.GetReportObject());
            dataModel.PropertyPaneImageIndex = 1;
            TaskChartType_Click(null, null);
            DataContext = dataModel;

            IvcPropertyList2 categoryProps = Report.GetCategoryProperty("Chart");
            int type = (int)categoryProps.getProperty("ChartType");
            UpdateGanttOptionStatus(type);
            if (visible)
                SetVisibility(true);
        }

        /// <summary>
        /// Does nothing while DataContext is null, for example during construction before the model
        /// is assigned.
        /// </summary>
        private void SetPropertyPaneIcon(int index) 
        {
            ReportModel dataModel = (ReportModel)DataContext;
            if (dataModel != null)
                dataModel.PropertyPaneImageIndex = index;
        }

        /// <summary>
        /// Shows the Gantt options only for CHART_TYPE_GANTT; any other type value collapses them.
        /// This runs at construction and again whenever a ChartType change is notified.
        /// </summary>
        private void UpdateGanttOptionStatus(int index)
        {
            ReportModel dataModel = (ReportModel)DataContext;
            if (dataModel != null)
            {
				if (index == (int)PropertyChartTypeValues.CHART_TYPE_GANTT)
                    dataModel.GanttOptionVisibility = Visibility.Visible;
                else
                    dataModel.GanttOptionVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Points the grid at the report object and subscribes this window to the report object and
        /// to every category list. A failed subscription is written to the console and the loop
        /// continues with the next list, so one failure does not stop the others or the
        /// constructor.
        /// </summary>
        private void InitReportForm(ReportItem report, PropertyGrid grid) 
	    {
		    Report = report;
		    DataTable table = Report.GetTable();
		    grid.PropertyList = (IvcPropertyList2)Report.GetReportObject();

		    Listener = this;
		    IvcEventPropertyList reportObject = Report.GetReportObject() as IvcEventPropertyList;
		    try 
		    {
			    reportObject.addListener(ref Listener);
		    }
		    catch(Exception e) 
		    {
			    Console.WriteLine(e.ToString());
		    }

		    List<IvcPropertyList2> categories = Report.GetReportCategoryObjects();
		    foreach (IvcPropertyList2 p in categories) {
                IvcEventPropertyList e = p as IvcEventPropertyList;
                try
                {
                    e.addListener(ref Listener);
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.ToString());
                }
		    }
	    }

        /// <summary>
        /// Show our form as a Modeless dialog box.
        /// The form is child owned by the parent window
        /// </summary>
        private void ShowFormModeless()
        {
            System.Windows.Forms.Form modelessDialog = new System.Windows.Forms.Form();
            modelessDialog.Show(this);
        }

        #region protected methods

        /// <summary>
        /// Lets this WPF window act as the owner for WinForms dialogs and forms, such as
        /// SaveFileDialog.ShowDialog(this) and Form.Show(this), through the Win32 handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }

        public void notifyPropertyCreated(string name)
        {
        }
        public void notifyPropertyDeleted(string name)
        {
        }

        /// <summary>
        /// Called by the property lists this window subscribed to in InitReportForm.
        /// </summary>
        public void notifyPropertyValueChanged(string name, object value)
        {
            ReportPropertyValueChanged(name, value);
        }

        /// <summary>
        /// Passes the final size and position to the report item when the window closes.
        /// </summary>
        void ReportWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Report.FormClosing(Width, Height, Left, Top);
        }

        private void ReportWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ReportVisibilityChanged(IsVisible);
        }

        /// <summary>
        /// Every change goes to the chart first. A ChartType change also toggles the Gantt options,
        /// and the value is unboxed as int, so it must arrive as a boxed int.
        /// </summary>
        public void ReportPropertyValueChanged(string name, object value)
        {
            if (ChartObject != null)
                ChartObject.BasePropertyValueChanged(name, value);

            if (name == "ChartType")
            {
                UpdateGanttOptionStatus((int)value);                       
            }
            
        }

        /// <summary>
        /// Becoming visible redraws the chart with the same (-1, -1) arguments that ReportEndConfig
        /// uses; hiding does nothing.
        /// </summary>
        public void ReportVisibilityChanged(bool visible)
        {
            if (visible)
                ChartObject.UpdateChart(-1, -1);
        }

        public void ReportDataClearAll()
        {
            ChartObject.BeginConfig();
        }

        public void ReportDataClear()
        {
            ChartObject.ClearData();
        }

        /// <summary>
        /// The chart type is re-read first, so if ChartType changed since the last run, the new
        /// chart object is the one that receives BeginConfig.
        /// </summary>
        public void ReportBeginConfig()
        {
            UpdateChartType();
            ChartObject.BeginConfig();
        }

        /// <summary>
        /// Configuration is closed before the look is applied and the chart is redrawn.
        /// </summary>
        public void ReportEndConfig()
        {
            
            ChartObject.EndConfig();
            ChartObject.UpdateLook();
            ChartObject.UpdateChart(-1, -1);
        }

        /// <summary>
        /// Exceptions from a single update are written to the console and are not passed back to
        /// the caller.
        /// </summary>
        public void ReportDataUpdated(int column, int row)
        {
            try
            {
                ChartObject.UpdateChart(column, row);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// The type strings are compared exactly and are case-sensitive; an unrecognised type
        /// exports nothing.
        /// </summary>
        public void ReportPublish(string type, string uri)
        {
 
            if (type == "image")
                Exporters.ExportImage(ChartControl, uri);
            if (type == "csv")
                Exporters.ExportCsv(Report.GetTable(), uri);
            if (type == "excel")
                Exporters.ExportExcel(Report.GetTable(), uri);
            if (type == "pdf")
                Exporters.ExportPdf(ChartControl, uri);
        }

        #endregion

        #region private methods
        /// <summary>
        /// Picks and binds ChartObject first, then wires the window and chart-control events, and
        /// finally initializes the chart object.
        /// </summary>
        private void InitChart()
        {           
            UpdateChartType();

            IsVisibleChanged += new DependencyPropertyChangedEventHandler(ReportWindow_IsVisibleChanged);
            Closing += new System.ComponentModel.CancelEventHandler(ReportWindow_Closing);
        
            ChartControl.ShowToolTips = true;
            ChartControl.ChartRegionMouseHover += new Syncfusion.Windows.Forms.Chart.ChartRegionMouseEventHandler(ChartControl_ChartRegionMouseHover);
            ChartControl.ChartRegionMouseDown += new Syncfusion.Windows.Forms.Chart.ChartRegionMouseEventHandler(ChartControl_ChartRegionMouseDown);
            ChartControl.ChartRegionMouseMove += new Syncfusion.Windows.Forms.Chart.ChartRegionMouseEventHandler(ChartControl_ChartRegionMouseMove);

            ChartObject.InitChartObject();
        }

        void ChartControl_ChartRegionMouseMove(object sender, ChartRegionMouseEventArgs e)
        {
            Type t = e.GetType();
        }

        void ChartControl_ChartRegionMouseDown(object sender, ChartRegionMouseEventArgs e)
        {
        }

        void ChartControl_ChartRegionMouseHover(object sender, ChartRegionMouseEventArgs e)
        {
            ChartObject.TooltipHovering(e);
        }

        private void DataChart_VisibleRangeChanged(object sender, EventArgs e)
        {
            ChartObject.BaseAdjustVisibleRange();
        }

        /// <summary>
        /// Returns early when the existing chart already has the requested type, so repeated
        /// configuration passes keep the same object. Otherwise the old chart's series models are
        /// cleared and a new object is bound to the report, table and control. For example, a
        /// change from CHART_TYPE_LINE to CHART_TYPE_PIE clears the LineChart series and binds a
        /// fresh PieChart.
        /// </summary>
        private void UpdateChartType()
        {
            IvcPropertyList2 categoryProps = Report.GetCategoryProperty("Chart");
			int charttype = (int)categoryProps.getProperty("ChartType");
			if (ChartObject != null && ChartObject.ChartType == charttype)
			{
				return;
			}
			else if (ChartObject != null)
			{
			    ChartObject.ClearSeriesModels();
			}

			DataTable table = Report.GetTable();
			switch ((int)categoryProps.getProperty("ChartType"))
			{
				case (int)PropertyChartTypeValues.CHART_TYPE_LINE:
					ChartObject = new LineChart();
					break;
				case (int)PropertyChartTypeValues.CHART_TYPE_PIE:
					ChartObject = new PieChart();
					break;
				case (int)PropertyChartTypeValues.CHART_TYPE_BAR:
					ChartObject = new BarChart();
					break;
				case (int)PropertyChartTypeValues.CHART_TYPE_GANTT:
					ChartObject = new GanttChart();
					break;
			}
			ChartObject.BaseInitImplementation(Report, table, ChartControl);
        }

        /// <summary>
        /// Chooses the export from the file extension, lower-cased so that ".PDF" matches ".pdf".
        /// Image extensions export the chart control, ".xsd" and ".xml" export the schema or data
        /// of the DataSet that holds the table, and any other extension exports nothing.
        /// </summary>
        private void AutoExport(string uri)
        {
            string ext = Exporters.GetExtension(uri);
            ext = ext.ToLower();
            switch(ext)
            {
                case ".bmp":
                case ".jpg":
                case ".gif":
                case ".tif":
                case ".wmf":
                case ".emf":
                case ".svg":
                case ".eps":
                    Exporters.ExportImage(ChartControl, uri);
                    break;

                case ".csv":
                    Exporters.ExportCsv(Report.GetTable(), uri);
                    break;

                case ".pdf":
                    Exporters.ExportPdf(ChartControl, uri);
                    break;

                case ".xsd":
                    Exporters.ExportSchema(Report.GetTable().DataSet, uri);
                    break;
                case ".xml":
                    Exporters.ExportData(Report.GetTable().DataSet, uri);
                    break;
                    
            }
        }
        #endregion


        #region Button events
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "Csv File (*.csv)|*.csv|Bitmap (*.bmp)|*.bmp|Bitmap (*.jpg)|*.jpg|Bitmap (*.gif)|*.gif|Bitmap (*.tif)|*.tif|Windows metafile (*.wmf)|*.wmf|Emf file(*.emf)|*.emf|Scalable Vector Graphics (*.svg)|*.svg|Encapsulated postscript(*.eps)|*.eps|Report Data Schema (*.xsd)|*.xsd|Report Data and Schema (*.xml)|*.xml";
            dialog.AddExtension = true;
            // Starting from an empty name means the name is still empty after a cancelled dialog,
            // and the check below then skips the export.
            dialog.FileName = "";
            dialog.ShowDialog(this);
            if (dialog.FileName != "")
                AutoExport(dialog.FileName);
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Exporters.Print(ChartControl, this);
        }

        private void ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
            Exporters.CopyToClipboard(ChartControl);
        }

        private void ButtonPick_Click(object sender, RoutedEventArgs e)
        {
            IvcCommand pickCommand = Report.Application.getCommand("interactivePickPosition");

            if ((object)pickCommand != null)
            {
                pickCommand.execute();

                bool chanckIfOk = (bool)pickCommand.getProperty("Param_2");

                if (chanckIfOk)
                {
                    string returnObjectReferenceString = (string)pickCommand.getProperty("Param_3");
                }
            }
        }
        #endregion

        #region Task Pane management events
        /// <summary>
        /// The add and delete actions are shown only in the data items view.
        /// </summary>
        private void ItemActionsEnabled(bool visible)
        {
            if (visible)
            {
                TaskAddItems.Visibility = Visibility.Visible;
                TaskDeleteItems.Visibility = Visibility.Visible;
            }
            else
            {
                TaskAddItems.Visibility = Visibility.Collapsed;
                TaskDeleteItems.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each task button below points the property grid at one category list, sets the pane
        /// caption and icon index, and hides the item actions.
        /// </summary>
        private void TaskChartType_Click(object sender, RoutedEventArgs e)
        {
            PropertyGrid.PropertyList = Report.GetCategoryProperty("Chart");

            PropertiesTasks.Text = "Chart Type And Titles";
            ItemsPane.Visibility = Visibility.Collapsed;
            PropertiesPane.Visibility = Visibility.Visible;
            SetPropertyPaneIcon(1);
            ItemActionsEnabled(false);
        }
        
        private void TaskChartOptions_Click(object sender, RoutedEventArgs e)
        {
            PropertyGrid.PropertyList = Report.GetCategoryProperty("Options");

            PropertiesTasks.Text = "Display Options";
            ItemsPane.Visibility = Visibility.Collapsed;
            PropertiesPane.Visibility = Visibility.Visible;
            SetPropertyPaneIcon(2);
            ItemActionsEnabled(false);
        }

        /// <summary>
        /// Shows the items pane with its actions. The grid edits the selected item's list when
        /// there is a selection; otherwise it stays cleared.
        /// </summary>
        private void TaskChartData_Click(object sender, RoutedEventArgs e)
        {
            ItemsTasks.Text = "Reported Items";
            ItemsPane.Visibility = Visibility.Visible;
            PropertiesPane.Visibility = Visibility.Visible;
            PropertyGrid.PropertyList = null;
            PropertiesTasks.Text = "";
            ItemActionsEnabled(true);

            if (ItemsListView.SelectedIndex != -1 && ItemsListView.SelectedItem != null)
            {
                ReportItemModel reportItem = (ReportItemModel)ItemsListView.SelectedItem;
                PropertyGrid.PropertyList = reportItem.PropertyList;
                PropertiesTasks.Text = reportItem.Name;
            }
            SetPropertyPaneIcon(3);
        }
        
        private void TaskChartCollect_Click(object sender, RoutedEventArgs e)
        {
            PropertyGrid.PropertyList = Report.GetCategoryProperty("Report");

            PropertiesTasks.Text = "Data Collection And Filtering";
            ItemsPane.Visibility = Visibility.Collapsed;
            PropertiesPane.Visibility = Visibility.Visible;
            ItemActionsEnabled(false);
            SetPropertyPaneIcon(4);
        }

        private void TaskGanttOptions_Click(object sender, RoutedEventArgs e)
        {
            PropertyGrid.PropertyList = Report.GetCategoryProperty("Gantt");

            PropertiesTasks.Text = "Gantt Item Options";
            ItemsPane.Visibility = Visibility.Collapsed;
            PropertiesPane.Visibility = Visibility.Visible;
            ItemActionsEnabled(false);
            SetPropertyPaneIcon(5);
        }

        private void TaskAddItem_Click(object sender, RoutedEventArgs e)
        {
            TaskAddItemPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            TaskAddItemPopup.StaysOpen = false;
            TaskAddItemPopup.IsOpen = true;
        }

        /// <summary>
        /// Adds a new entry to the report object's "Data" list property from the named template.
        /// </summary>
        IvcPropertyList2 CreateItem(String type)
        {
            IvcPropertyList2 report = (IvcPropertyList2)Report.GetReportObject();
            IvcPropertyListListProperty dataProperty = (IvcPropertyListListProperty)report.getPropertyObject("Data");
            return (IvcPropertyList2)dataProperty.AddValueFromTemplate(type);
        }

        /// <summary>
        /// "Component Statistics" and "Component Property" both use the ReportComponentProperty
        /// template. The last entry in the items list is selected afterwards, whichever header
        /// matched.
        /// </summary>
        private void TaskAddItemMenu_Click(object sender , RoutedEventArgs e)
        {
            TaskAddItemPopup.IsOpen = false;
            MenuItem item = (MenuItem)sender;

            String name = (String)item.Header;

            if (name == "Component Statistics")
            {
                CreateItem("ReportComponentProperty");
            }
            if (name == "Component State")
            {
                CreateItem("ReportComponentState");
            }
            if (name == "Component Property")
            {
                CreateItem("ReportComponentProperty");
            }
            if (name == "Property At All Components")
            {
                CreateItem("ReportAllComponentsProperty");
            }
            if (name == "Gantt Flow Input/Output")
            {
                CreateItem("ReportGanttPartFlow");
            }

            ItemsListView.SelectedIndex = ItemsListView.Items.Count - 1;

        }

        /// <summary>
        /// After a deletion, the entry just before the deleted one is selected; for example,
        /// deleting index 2 selects index 1. Deleting index 0 leaves the selection as the list view
        /// sets it.
        /// </summary>
        private void TaskDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            IvcPropertyList2 report = (IvcPropertyList2)Report.GetReportObject();
            IvcPropertyListListProperty dataProperty = (IvcPropertyListListProperty)report.getPropertyObject("Data");

            if (ItemsListView.SelectedIndex != -1)
            {
                int next = ItemsListView.SelectedIndex;
                dataProperty.DeleteValueAt(ItemsListView.SelectedIndex);
                next--;
                if (next >= 0)
                    ItemsListView.SelectedIndex = next;
            }
        }

        /// <summary>
        /// The grid follows the selection only when exactly one item was added; any other change
        /// clears the grid and the caption.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1)
            {
                ReportItemModel reportItem = (ReportItemModel)e.AddedItems[0];
                PropertyGrid.PropertyList = reportItem.PropertyList;
                PropertiesTasks.Text = reportItem.Name;
            }
            else
            {
                PropertyGrid.PropertyList = null;
                PropertiesTasks.Text = "";
            }
        }

        #endregion

    }
}
