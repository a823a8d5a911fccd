/*
 * Holds one report's live data and its window: a DataTable, a parallel list of column type codes,
 * and at most one report window created on demand. BeginConfig empties the table, AddColumn
 * rebuilds it, and EndConfig notifies the window. Values then arrive through AddDataRow,
 * UpdateDataRow and UpdateDataColumn. Each change is forwarded to any open window, with -1 marking
 * the index that does not apply. The window is chosen by report type and owned by the application
 * window, and when it closes it leaves its geometry here. WindowWrapper presents a raw handle as a
 * WinForms IWin32Window.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using vcCOM;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Interop;
using System.Data;

namespace TelveVo.Radical.Reports
{
    #region IWin32Window
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
    #endregion

    public class ReportItem: IReportItem
    {
        /// <summary>
        /// Supplies the application, its window handle and the report start time.
        /// </summary>
        private Reporting ReportOwner;
        private vcCOM.IvcPropertyList ReportObject;
        private string ReportName;
        private DataTable Table;
        /// <summary>
        /// Type code of each column, in the same order as Table.Columns; the row and column writers
        /// look up conversions here by column index.
        /// </summary>
        private ArrayList ColumnTypes;
        private string ReportType;

        private global::Reporting.IBaseReportWindow ReportForm;
        /// <summary>
        /// Geometry saved by FormClosing; a width of 0 means no window has closed yet, so a new
        /// window keeps its own size.
        /// </summary>
        private double WindowWidth;
        private double WindowHeight;
        private double WindowLeft;
        private double WindowTop;
        
        public ReportItem(Reporting owner, string name, vcCOM.IvcPropertyList item, DataTable table, string type)
        {
            ReportOwner = owner;
            ReportName = name;
            ReportObject = item;
            Table = table;
            ReportType = type;
            ReportForm = null;
            ColumnTypes = new ArrayList();
            WindowWidth = 0;
            WindowHeight = 0;
            WindowLeft = 0;
            WindowTop = 0;
        }

        public vcCOM.IvcApplication2 Application
        {
            get {
                return ReportOwner.GetApplication();
            }
        }

        public string Name
        {
            get {
                return ReportName;
            }
        }

        public Reporting GetReporting()
        {
            return ReportOwner;
        }

        public vcCOM.IvcPropertyList GetReportObject()
        {
            return ReportObject;
        }

        /// <summary>
        /// Returns the report object itself when the named property is a list of property lists,
        /// and otherwise that property's value as a property list, or null if the value is not one.
        /// PieChart reads its Options category this way.
        /// </summary>
        public vcCOM.IvcPropertyList2 GetCategoryProperty(string name)
        {
            vcCOM.IvcPropertyList2 am = (vcCOM.IvcPropertyList2)ReportObject;
            vcCOM.IvcProperty prop = am.getPropertyObject(name);
            string type = (string)prop.getProperty("Type");
            vcCOM.IvcPropertyList2 category;
            if (type == "List<PropertyList>")
            {
                category = (vcCOM.IvcPropertyList2)ReportObject;
            }
            else
            {
                category = prop.ExtendedValue as vcCOM.IvcPropertyList2;
            }
            return category;
        }

        /// <summary>
        /// Collects the value of every property whose Type is exactly PropertyList, in property
        /// order, skipping any value that is not an IvcPropertyList2.
        /// </summary>
        public List<vcCOM.IvcPropertyList2> GetReportCategoryObjects()
        {
            List<vcCOM.IvcPropertyList2> categories = new List<vcCOM.IvcPropertyList2>();

            vcCOM.IvcPropertyList2 report = (vcCOM.IvcPropertyList2)ReportObject;
            for (int i = 0; i < report.PropertyCount; i++)
            {
                string name = report.getPropertyName(i);
                vcCOM.IvcProperty prop = report.getPropertyObject(name);
                string type = (string)prop.getProperty("Type");
                if(type == "PropertyList")
                {
                    vcCOM.IvcPropertyList2 category = prop.ExtendedValue as vcCOM.IvcPropertyList2;
                    if (category != null)
                        categories.Add(category);
                }
            }

            return categories;
        }

        /// <summary>
        /// Read anew on each call from the Data list property, so it follows entries added or
        /// removed since construction.
        /// </summary>
        public int DataItemCount
        {
            get {
                vcCOM.IvcPropertyList2 am = (vcCOM.IvcPropertyList2)ReportObject;
                vcCOM.IvcPropertyListListProperty Data = (vcCOM.IvcPropertyListListProperty)am.getPropertyObject("Data");
                return Data.ValueCount;
            }
        }

        public vcCOM.IvcPropertyList2 GetDataItem(int index)
        {
            vcCOM.IvcPropertyList2 am = (vcCOM.IvcPropertyList2)ReportObject;
            vcCOM.IvcPropertyListListProperty Data = (vcCOM.IvcPropertyListListProperty)am.getPropertyObject("Data");
            return (vcCOM.IvcPropertyList2)Data.GetExtendedValueAt(index);
        }

        public string GetReportType()
        {
            return ReportType;
        }

        /// <summary>
        /// Builds a window only when none exists: the chart, image and composite types share
        /// ReportWindow, and the BOM type uses BomWindow. A new window is owned by the application
        /// window and, if an earlier window closed with a positive width, gets that size and
        /// position back. An existing window is only made visible, and only when show is true.
        /// </summary>
        public void InitReportForm(bool show)
        {
            if (ReportForm == null)
            {
                switch (ReportType)
                {
                    case "ReportChart":
                        ReportForm = new global::Reporting.ReportWindow(ReportName, this, show);
                        break;
                    case "ReportBom":
                        ReportForm = new global::Reporting.BomWindow(ReportName, this, show);
                        break;
                    case "ReportImage":
                        ReportForm = new global::Reporting.ReportWindow(ReportName, this, show);
                        break;
                    case "ReportComposite":
                        ReportForm = new global::Reporting.ReportWindow(ReportName, this, show);
                        break;
                }

                WindowInteropHelper wih = new WindowInteropHelper(ReportForm.GetWindow());
                wih.Owner = ReportOwner.ApplicationHWND;

                if (WindowWidth > 0)
                {
                    ReportForm.SetSize(WindowWidth, WindowHeight, WindowLeft, WindowTop);
                }
            }
            else
            {
                if (show)
                {
                    ReportForm.SetVisibility(true);
                }
            }
        }

        /// <summary>
        /// Hiding keeps the window alive until it closes; showing goes through InitReportForm,
        /// which builds a window if needed.
        /// </summary>
        public void ShowReportForm(bool show)
        {
            if (show)
            {
                InitReportForm(show);
            }
            else
            {
                if (ReportForm != null)
                {
                    ReportForm.SetVisibility(false);
                }
            }
        }

        /// <summary>
        /// Called by the window as it closes; dropping the reference makes the next InitReportForm
        /// build a new window, placed with the geometry saved here.
        /// </summary>
        public void FormClosing(double width, double height, double left, double top)
        {
            WindowWidth = width;
            WindowHeight = height;
            WindowLeft = left;
            WindowTop = top;
            if(ReportForm != null)
                ReportForm.SetVisibility(false);
            ReportForm = null;
        }

        public DataTable GetTable()
        {
            return Table;
        }

        public string GetName()
        {
            return ReportName;
        }

        /// <summary>
        /// Empties rows, columns and type codes first and only then tells the window, so the window
        /// sees an empty table.
        /// </summary>
        public void ClearAll()
        {
            Table.Clear();
            Table.Columns.Clear();
            ColumnTypes.Clear();
            if (ReportForm != null)
            {
                ReportForm.ReportDataClearAll();
            }
        }

        public void ClearData()
        {
            if (ReportForm != null)
            {
                ReportForm.ReportDataClear();
            }
        }

        /// <summary>
        /// Notifies the window before emptying the table, the reverse of ClearAll; columns must
        /// then be added again with AddColumn.
        /// </summary>
        public void BeginConfig()
        {
            if (ReportForm != null)
            {
                ReportForm.ReportBeginConfig();
            }
            Table.Clear();
            Table.Columns.Clear();
            ColumnTypes.Clear();
        }

        public void EndConfig()
        {
            if (ReportForm != null)
            {
                ReportForm.ReportEndConfig();
            }
        }

        /// <summary>
        /// Maps a type code to a column type: 1 and 8 both give int, and 5 and 6 both give
        /// DateTime, with 6 holding times relative to the report start. Only RGB columns (7) accept
        /// DBNull. The code is recorded in ColumnTypes so later values can be converted per column.
        /// </summary>
        public void AddColumn(string name, int type)
        {
            DataColumn Column = null;
            bool allow_db_null = false;
            switch (type)
            {
                case 1: //int
                    Column = Table.Columns.Add(name, typeof(int));
                    break;
                case 2: //float
                    Column = Table.Columns.Add(name, typeof(float));
                    break;
                case 3: //boolean
                    Column = Table.Columns.Add(name, typeof(bool));
                    break;
                case 4: //string type
                    Column = Table.Columns.Add(name, typeof(string));
                    break;
                case 5: //datetime, absolute
                    Column = Table.Columns.Add(name, typeof(DateTime));
                    break;
                case 6: //datetime, relative
                    Column = Table.Columns.Add(name, typeof(DateTime));
                    break;
                case 7: //RGB 
                    Column = Table.Columns.Add(name, System.Type.GetType("System.Byte[]"));
                    allow_db_null = true;
                    break;
                case 8: //integer
                    Column = Table.Columns.Add(name, typeof(Int32));
                    break;
            }
            Column.AllowDBNull = allow_db_null;
            Column.ReadOnly = false;
            Column.Unique = false;
            ColumnTypes.Add(type);
        }
        
        /// <summary>
        /// Fills cells by position. Each cell has its own try block, so a value that fails to
        /// convert or store is logged and leaves only that cell unset while the others are still
        /// filled.
        /// </summary>
        void ProcessDataRow(DataRow row, object[] Data)
        {
            for (int i = 0; i < Data.Length; i++)
            {
                try
                {
                    switch ((int)ColumnTypes[i])
                    {
                        case 6: //relative time
                            // Relative time is seconds after the report start. Start 10:00:00 plus
                            // 90.0 gives 10:01:30. Any number is taken, an int as well as a double.
                            row[i] = GetReporting().GetReportStart().AddSeconds(Convert.ToDouble(Data[i]));
                            break;
                        case 7: //RGB
                            // The value must be an object array whose first two items are ints;
                            // otherwise the cast throws and the cell is skipped.
                            object[] rgb = (object[])Data[i];
                            int rgb_width = (int)rgb[0];
                            int rgb_height = (int)rgb[1];
                            row[i] = Data[i];
                            break;
                        default:
                            row[i] = Data[i];
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Writes Data[i] into row i of one column, using the same relative-time conversion as
        /// ProcessDataRow for code 6. One try block covers the whole column, so the first failure,
        /// such as more values than rows, stops the loop and keeps the cells already written.
        /// </summary>
        void ProcessDataColumn(int index, object[] Data)
        {
            DataColumn Column = Table.Columns[index];
            try
            {
                if ((int)ColumnTypes[index] == 6)
                {
                    for (int i = 0; i < Data.Length; i++)
                    {
                        DataRow row = Table.Rows[i];
                        row[index] = GetReporting().GetReportStart().AddSeconds(Convert.ToDouble(Data[i]));
                    }
                }
                else
                {
                    for (int i = 0; i < Data.Length; i++)
                    {
                        DataRow row = Table.Rows[i];
                        row[index] = Data[i];
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void AddDataRow(object[] Data)
        {
            DataRow row = Table.NewRow();
            ProcessDataRow(row, Data);
            Table.Rows.Add(row);
            if (ReportForm != null)
            {
                // The new row is the last one, so Count - 1 is passed with column -1 to mark a
                // whole-row update.
                ReportForm.ReportDataUpdated(-1, this.Table.Rows.Count - 1);
            }
        }

        public void UpdateDataRow(int row_index, object[] Data)
        {
            DataRow row;
            bool new_row = false;
 
            // An index at or past the end appends a new row instead: with 3 rows, index 3 gives 4
            // > 3 and adds a fourth row.
            if (row_index + 1 > Table.Rows.Count)
            {
                row = Table.NewRow();
                new_row = true;
            }
            else
            {
                row = Table.Rows[row_index];
            }

            ProcessDataRow(row, Data);

            if (new_row)
            {
                Table.Rows.Add(row);
            }

            if (ReportForm != null)
            {
                ReportForm.ReportDataUpdated(-1, row_index);
            }
        }

        public void UpdateDataColumn(int column_index, object[] Data)
        {
            ProcessDataColumn(column_index, Data);
            if (ReportForm != null)
            {
                ReportForm.ReportDataUpdated(column_index, -1);
            }
        }

        public void Publish(string type, string uri)
        {
            // Builds a hidden window if none exists, since exporting goes through the window's
            // ReportPublish.
            if (ReportForm == null)
            {
                InitReportForm(false);
            }
            ReportForm.ReportPublish(type, uri);
        }
    }
}
