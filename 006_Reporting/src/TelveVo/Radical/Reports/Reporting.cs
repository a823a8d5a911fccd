/*
 * Keeps the named reports, each one a DataTable in a shared DataSet plus a ReportItem in an
 * observable collection, with the name as the key for both. The class also holds the host
 * application, its window handle and the simulation time range for the items to read. Creation
 * ignores names that already exist, and lookup first checks that the table exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TelveVo.Radical.Reports;
using vcCOM;
using Reporting;
namespace TelveVo.Radical.Reports
{
    public class Reporting : IReporting
    {
        /// <summary>
        /// Shared DataSet that holds one table per report name; LaunchReport hands the whole set to
        /// the composite report.
        /// </summary>
        DataSet ReportDatabase = new DataSet();
        
        ObservableCollection<ReportItem> ReportItems = new ObservableCollection<ReportItem>();

        // HWND Handle for the host application instance
        IntPtr ReportApplicationHWND;
        // ReferenceToApplication
        IvcApplication2 ReportApplication;
        // Start simulation time
        DateTime ReportStartTime;
        // End simulation time
        DateTime ReportEndTime;

        public IvcApplication2 GetApplication()
        {
            return ReportApplication;
        }

        public object GetReportList()
        {
            return ReportItems;
        }

        /// <summary>
        /// A duplicate name is ignored, so the existing table and item stay in place.
        /// </summary>
        void NewReport(string name, IvcPropertyList item, string type)
        {
			if (!ReportDatabase.Tables.Contains(name))
			{
				ReportDatabase.Tables.Add(name);
				DataTable table = ReportDatabase.Tables[name];
                ReportItems.Add(new ReportItem(this, name, item, table, type));
			}
        }

        /// <summary>
        /// Removes both the table and the item, so GetReportItem stops finding the name.
        /// </summary>
        void DelReport(string name)
        {
            if (ReportDatabase.Tables.Contains(name))
            {
                IReportItem item = GetReportItem(name);
                ReportDatabase.Tables.Remove(name);
                ReportItems.Remove((ReportItem)item);
            }
        }

        /// <summary>
        /// Reads t[0] to t[4] as the year, month, day, hour and minute, and t[5] as seconds with a
        /// fraction. Each element is unboxed, so it must be a boxed int or double. The fraction is
        /// truncated to whole milliseconds; for example, 12.3456 gives 12 seconds and 345
        /// milliseconds.
        /// </summary>
        public DateTime ConvertDateTimeArray(object[] t)
        {
            double seconds = (double)t[5];
            int int_seconds = (int)seconds;
            int milliseconds = (int)((seconds - int_seconds) * 1000);
            return new DateTime((int)t[0], (int)t[1], (int)t[2], (int)t[3], (int)t[4], int_seconds, milliseconds);
        }

        public DateTime GetReportStart()
        {
            return ReportStartTime;
        }

        public DateTime GetReportEnd()
        {
            return ReportEndTime;
        }


        public void SimulationStart(object[] start_time, object[] end_time)
        {
            ReportStartTime = ConvertDateTimeArray(start_time);
            ReportEndTime = ConvertDateTimeArray(end_time);
        }

        public void SimulationReset()
        {
        }

        public void CreateReportItem(string name, IvcPropertyList item, string type)
        {
            NewReport(name, item, type);
        }

        //Launch a chart and display on screen
        public void LaunchReportItem(string name)
        {
            ReportItem item = (ReportItem)GetReportItem(name);
            if (item != null)
                item.ShowReportForm(true);
        }

        //Delete a report item from the model
        public void DeleteReportItem(string name)
        {
            // The form is hidden before the report is removed from the collections.
            ReportItem item = (ReportItem)GetReportItem(name);
            if (item != null)
                item.ShowReportForm(false);
            DelReport(name);
        }

        /// <summary>
        /// Returns null when no table has that name, even if an item with the name exists.
        /// </summary>
        public IReportItem GetReportItem(string name)
        {
			if (ReportDatabase.Tables.Contains(name))
			{
				foreach (ReportItem item in ReportItems)
                {
					if (item.GetName() == name)
						return item;
				}
			}
            return null;
        }

        //Interactive tell which report to show
        public string SelectReportItem(string type, string messsage)
        {
            SelectWindow dialog = new SelectWindow(messsage, type, this);
            dialog.ShowDialog();
            return dialog.SelectedReport;
        }

        /// <summary>
        /// The application and window handle are stored before any item's form is initialized, so
        /// GetApplication and ApplicationHWND already return them during that step.
        /// </summary>
        public void StartReporting(IvcApplication2 app, IntPtr hwnd)
        {
            ReportApplication = app;
            ReportApplicationHWND = hwnd;
            foreach (ReportItem item in ReportItems)
            {
                item.InitReportForm(false);
            }
        }

        public IntPtr ApplicationHWND
        {
            get
            {
                return ReportApplicationHWND;
            }
        }

        ////////////////////////////////
        //Composite Report Launcher
        ////////////////////////////////
        public void LaunchReport(string uri)
        {
            Exporters.LaunchCompositeReport(new WindowWrapper(ReportApplicationHWND), ReportDatabase, uri);
        }
    }
}
