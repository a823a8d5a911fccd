/*
 * Draws one line series for each data table column after the first, plotted against the first
 * column as time. EndConfig rebuilds all series from the table's current columns. When
 * FilterSamples is above one, each series' data binding is wrapped in a FilterDataModel. A later
 * FilterSamples property change resizes or adds that wrapper on every series. ShowChart clears the
 * data when the simulation time is zero. UpdateChart refreshes the time axis, and tooltips show
 * the column name and value under the mouse.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelveVo.Radical.Reports;
using Syncfusion.Windows.Forms.Chart;

namespace Reporting
{
    [ComVisible(false)]
    public class LineChart : BaseChart
    {
        override public int ChartType
        {
            get
            {
                return 1; // LineChart
            }
        }

        override public void ShowChart(bool show)
        {
            // The cast needs SimTime to come back as a boxed double, or it throws
            // InvalidCastException. Only an exact zero clears the chart; any other time leaves the
            // data untouched.
            double sim_time = (double)Report.Application.getProperty("SimTime");

            // Clear chart if simulation time is zero -> new simulation
            if (sim_time == 0)
            {
                ClearData();
            }
        }

        /// <summary>
        /// Series that already have a FilterDataModel only get a new size. Others have their
        /// binding model wrapped. Unlike EndConfig, a filter of 1 or less is still applied here.
        /// </summary>
        private void SetFilter(int filter)
        {
            for (int i = 0; i < ChartDisplay.Series.Count; i++)
            {
                ChartSeries series = ChartDisplay.Series[i];
                
                FilterDataModel model = series.SeriesModel as FilterDataModel;
                
                if (model != null)
                {
                    model.SetFilterSize(filter);
                }
                else
                {
                    ChartDataBindModel dbm = series.SeriesModel as ChartDataBindModel;
                    model = new FilterDataModel(dbm, filter);
                    series.SeriesModel = model;

                }
            }
        }

        /// <summary>
        /// Call only after the table's columns are defined, because the series are built from
        /// DT.Columns at this point.
        /// </summary>
        override public void EndConfig()
        {
            ClearSeriesModels();
            ChartDisplay.Indexed = false;

           vcCOM.IvcPropertyList2 ReportProperties = Report.GetCategoryProperty("Report");
           // These casts need the properties to hold a boxed int and a boxed bool.
           int FilterSamples = (int)ReportProperties.getProperty("FilterSamples");

           vcCOM.IvcPropertyList2 Options      = Report.GetCategoryProperty("Options");
           bool DisplayShadow = (bool)Options.getProperty("DisplayShadow");

            
           // we start from second column, first column is time
            for (int i = 1; i < DT.Columns.Count; i++)
            {
                DataColumn column = DT.Columns[i];
                ChartSeries series = NewSeries();
                
                ChartDataBindModel dbm = null;
                
                // Each series gets its own binding over the same table, with column 0 as X and
                // only its own column as Y.
                dbm = new ChartDataBindModel(DT.DataSet, DT.TableName);
                dbm.XName = DT.Columns[0].ColumnName;
                dbm.YNames = new string[] { column.ColumnName };

                series.Name = column.ColumnName;
                series.Text = series.Name;

                
                
                // For example, FilterSamples 5 wraps the binding in a five-sample FilterDataModel.
                // A value of 1 or 0 binds the raw table directly.
                if (FilterSamples > 1)
                {
                    FilterDataModel model = new FilterDataModel(dbm, FilterSamples);
                    series.SeriesModel = model;
                }
                else
                    series.SeriesModel = dbm;
                
                series.Type = Syncfusion.Windows.Forms.Chart.ChartSeriesType.Line;
                series.Style.DisplayShadow = DisplayShadow;

                ChartDisplay.Series.Add(series);
            }

            // The X values are treated as DateTime, and "T" labels them with the long time
            // pattern.
            ChartDisplay.PrimaryXAxis.ValueType = ChartValueType.DateTime;            
            ChartDisplay.PrimaryXAxis.DateTimeFormat = "T";                    // Time format
            ChartDisplay.PrimaryXAxis.RoundingPlaces = 12;
            ChartDisplay.PrimaryXAxis.RangeType = ChartAxisRangeType.Set;
            ChartDisplay.PrimaryXAxis.LabelIntersectAction = ChartLabelIntersectAction.MultipleRows;

            // A fixed range of 0 to 60, step 10, is set first, and then the range type is put back
            // to Auto.
            ChartDisplay.PrimaryYAxis.RangeType = ChartAxisRangeType.Set;
            ChartDisplay.PrimaryYAxis.Range.Min = 0;
            ChartDisplay.PrimaryYAxis.Range.Max = 60;
            ChartDisplay.PrimaryYAxis.Range.Interval = 10;
            ChartDisplay.PrimaryYAxis.RangeType = ChartAxisRangeType.Auto;

            ChartDisplay.Text = "";
            ChartDisplay.PrimaryYAxis.Title = "Values";
            ChartDisplay.PrimaryXAxis.Title = "Time";
            ChartDisplay.PrimaryYAxis.Inversed = false;

        }

        /// <summary>
        /// Only FilterSamples is acted on, and its value must be a boxed int.
        /// </summary>
        override public void PropertyValueChanged(string name, object value)
        {
            switch (name)
            {
                    case "FilterSamples":
                        SetFilter((int)value);
                    break;
                
                default:
                        break;
            }
        }


        override public void UpdateChart(int column, int row)
        {
            // The column and row arguments are not used; each update only recalculates the time
            // axis range.
            UpdateAxisTimeRange(0);
        }


        override public void TooltipHovering(ChartRegionMouseEventArgs e)
        {
            // Series i draws column i+1, because column 0 holds time. For example, SeriesIndex 0
            // and PointIndex 3 show column 1's name and the value at DT.Rows[3][1], with one
            // decimal place. The checks skip regions that fall outside the table.
            if( e.Region.SeriesIndex>=0 && DT.Columns.Count > e.Region.SeriesIndex+1 && DT.Rows.Count > e.Region.PointIndex)
                e.Region.ToolTip = String.Format("{0} {1:F1}", DT.Columns[e.Region.SeriesIndex + 1].ColumnName, DT.Rows[e.Region.PointIndex][e.Region.SeriesIndex + 1]);
        }


    }
}
