/*
 * Builds a column chart over a shared DataTable, where column 0 gives the X values and each later
 * column becomes one series bound to the table. BeginConfig empties the series and rows. EndConfig
 * then reads the stacked and shadow options, builds the series and picks a time or numeric X axis
 * from column 0's type. Later, UpdateChart re-ranges the axis, PropertyValueChanged switches
 * stacking and TooltipHovering reads values straight from the table.
 */
using System;

using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Controls;
using System.Security.Permissions;

using HWND = System.UInt32;
using System.Data;
using System.Drawing.Drawing2D;

using TelveVo.Radical;
using TelveVo.Radical.Reports;
using Syncfusion.Windows.Forms.Chart;


namespace Reporting
{
    [ComVisible(false)]
    class BarChart : BaseChart
    {

        /// <summary>
        /// Overrides the base value of 0, letting callers tell this chart kind apart.
        /// </summary>
        public override int ChartType
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Unlike the base ClearData, rows are removed only when the report's Display property is
        /// 1; any other value keeps the data.
        /// </summary>
        public override void ClearData()
        {
            vcCOM.IvcPropertyList2 plist = Report.GetCategoryProperty("Report");
            int d = (int)plist.getProperty("Display");
            if (d == 1)
            {
                DT.Clear();
            }
        }


        /// <summary>
        /// Empties the table as well as the series, so configuration always starts with no rows.
        /// </summary>
        public override void BeginConfig()
        {
            // Define the initial states
            ClearSeriesModels();
            DT.Clear();
        }
        public override void EndConfig()
        {
            // Drops series from any earlier EndConfig so a second call does not add duplicates.
            ClearSeriesModels();
            ChartDisplay.Indexed = false;
            vcCOM.IvcPropertyList2 plist = Report.GetCategoryProperty("Report");
            int samples = (int)plist.getProperty("FilterSamples");

            vcCOM.IvcPropertyList2 plist2 = Report.GetCategoryProperty("Options");
            bool stacked = (bool)plist2.getProperty("DisplayStacked");
            bool usingshadow = (bool)plist2.getProperty("DisplayShadow");

            // Column 0 must exist; its type alone decides between a time axis and a numeric axis.
            bool usingtime = (DT.Columns[0].DataType == typeof(DateTime));
            if (usingtime)
            {
                // Starts at 1 because column 0 is the X column: columns Time, A and B give two
                // series, A and B, both plotted against Time.
                for (int i = 1; i < DT.Columns.Count; i++)
                {
                    DataColumn dc = DT.Columns[i];
                    ChartSeries Series = NewSeries();

                    Series.Type = stacked ? ChartSeriesType.StackingColumn : ChartSeriesType.Column;
                    ChartDataBindModel DataModel = null;
                    // Each series gets its own model over the whole table, reading X from column 0
                    // and Y from its one column.
                    DataModel = new ChartDataBindModel(DT.DataSet, DT.TableName);
                    DataModel.XName = DT.Columns[0].ColumnName;
                    DataModel.YNames = new string[] { dc.ColumnName };
                    Series.Name = dc.ColumnName;
                    Series.Text = Series.Name;

                    Series.SeriesModel = DataModel;
                    Series.Style.DisplayShadow = usingshadow;

                    
                    ChartDisplay.Series.Add(Series);

                }
                ChartDisplay.PrimaryXAxis.ValueType = ChartValueType.DateTime;
                ChartDisplay.PrimaryXAxis.DateTimeFormat = "T";
                ChartDisplay.PrimaryXAxis.RoundingPlaces = 12;
                ChartDisplay.PrimaryXAxis.RangeType = ChartAxisRangeType.Set;
                ChartDisplay.PrimaryXAxis.Title = "Time";
            }
            else
            {
                for (int i = 1; i < DT.Columns.Count; i++)
                {
                    DataColumn dc = DT.Columns[i];
                    ChartSeries Series = NewSeries();

                    Series.Type = stacked ? ChartSeriesType.StackingColumn : ChartSeriesType.Column;
                    ChartDataBindModel DataModel = null;
                    DataModel = new ChartDataBindModel(DT.DataSet, DT.TableName);
                    DataModel.XName = DT.Columns[0].ColumnName;
                    DataModel.YNames = new string[] { dc.ColumnName };
                    Series.Name = dc.ColumnName;
                    Series.Text = Series.Name;

                    Series.SeriesModel = DataModel;
                    Series.Style.DisplayShadow = usingshadow;

                    
                    ChartDisplay.Series.Add(Series);

                }
                ChartDisplay.PrimaryXAxis.ValueType = ChartValueType.Double;
                ChartDisplay.PrimaryXAxis.RoundingPlaces = 1;
                ChartDisplay.PrimaryXAxis.RangeType = ChartAxisRangeType.Set;
                ChartDisplay.PrimaryXAxis.Title = "Item";
            }

            ChartDisplay.PrimaryXAxis.LabelIntersectAction = ChartLabelIntersectAction.MultipleRows;    

            ChartDisplay.PrimaryYAxis.RangeType = ChartAxisRangeType.Auto;
            ChartDisplay.PrimaryYAxis.Title = "Values";
            ChartDisplay.SmoothingMode = SmoothingMode.AntiAlias;
            ChartDisplay.PrimaryYAxis.Inversed = false;

        }

        public override void PropertyValueChanged(string name, object value)
        {
            // Only stacking is handled here; the value must be a bool or the cast throws.
            if (name == "DisplayStacked")
            {
                foreach (ChartSeries Series in ChartDisplay.Series)
                {
                    Series.Type = (bool)value ? ChartSeriesType.StackingColumn : ChartSeriesType.Column;
                }
            }
        }

        public override void UpdateChart(int column, int row)
        {
            // The column and row arguments are not used. A time table takes its range end from the
            // last row of column 0; otherwise -1 leaves the X range automatic.
            bool usingtime = (DT.Columns[0].DataType == typeof(DateTime));
            if (usingtime)
            {
                UpdateAxisTimeRange(0);
            }
            else
            {
                UpdateAxisIndexRange(-1);
            }
        }

        public override void TooltipHovering(ChartRegionMouseEventArgs e)
        {
            // Series index i maps to table column i + 1 because column 0 holds X; regions outside
            // the table get no tooltip.
            if (e.Region.SeriesIndex >= 0 && DT.Columns.Count > e.Region.SeriesIndex + 1 && DT.Rows.Count > e.Region.PointIndex)
            {
                // SeriesIndex 0 and PointIndex 2 read column 1 of row 2, shown with one decimal,
                // as in "A 12.3".
                e.Region.ToolTip = String.Format("{0} {1:F1}", DT.Columns[e.Region.SeriesIndex + 1].ColumnName, DT.Rows[e.Region.PointIndex][e.Region.SeriesIndex + 1]);
            }
        }

    }
}
