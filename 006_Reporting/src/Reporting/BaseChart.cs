/*
 * Holds what every chart type shares: the report item, the chart control, the data table, the
 * series it created and the time span the X axis should show. BaseInitImplementation must run
 * first to set these fields. InitChartObject then calls the overridable BeginConfig, EndConfig,
 * UpdateLook and UpdateChart in that order, so subclasses build series in EndConfig through
 * NewSeries and ClearSeriesModels can later detach them. Property changes go through
 * BasePropertyValueChanged, which reapplies the look before the subclass reacts.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Controls;
using System.Security.Permissions;

using HWND = System.UInt32;
using System.Windows.Forms;
using System.Data;

using TelveVo.Radical;
using TelveVo.Radical.Reports;
using Syncfusion.Windows.Forms.Chart;

namespace Reporting
{
    [ComVisible(false)]
    public class BaseChart 
    {
        protected ReportItem Report;
        protected ChartControl ChartDisplay;
        /// <summary>
        /// Only series made by NewSeries; ClearSeriesModels walks this list to detach their models.
        /// </summary>
        ArrayList DataSeries;
        protected DataTable DT;

        #region Generic Methods
        /// <summary>
        /// WindowSpan starts as the report's length and becomes the visible X range in
        /// BaseAdjustVisibleRange; HistorySpan is set from the data in UpdateAxisTimeRange.
        /// </summary>
        protected TimeSpan HistorySpan;
        protected TimeSpan WindowSpan;

        private void InitHistory()
        {
            HistorySpan = new TimeSpan(0);
            // WindowSpan is report end minus start, rebuilt from its total seconds, so a one-hour
            // report gives one hour.
            WindowSpan = Report.GetReporting().GetReportEnd() - Report.GetReporting().GetReportStart();
            double Seconds = WindowSpan.TotalSeconds * (1.0);
            WindowSpan = Report.GetReporting().GetReportStart().AddSeconds(Seconds) - Report.GetReporting().GetReportStart();
        }

        public void UpdateLook()
        {
            // A missing property or one of the wrong type throws here; the error goes to the
            // console, the remaining settings in this block are skipped and the zoom setup below
            // still runs.
            try
            {
                vcCOM.IvcPropertyList2 plist = Report.GetCategoryProperty("Chart");
                ChartDisplay.Text = (string)plist.getProperty("Title");

                vcCOM.IvcPropertyList2 plist2 = Report.GetCategoryProperty("Options");
                ChartDisplay.Series3D = (bool)plist2.getProperty("Display3D");
                ChartDisplay.Legend.Visible = (bool)plist2.getProperty("DisplayLegend");
                // Codes outside the listed cases leave the current setting unchanged.
                switch ((int)plist2.getProperty("LegendPosition"))
                {
                    case 1: ChartDisplay.LegendPosition = ChartDock.Right; break;
                    case 2: ChartDisplay.LegendPosition = ChartDock.Bottom; break;
                    case 3: ChartDisplay.LegendPosition = ChartDock.Top; break;
                    case 4: ChartDisplay.LegendPosition = ChartDock.Left; break;
                    case 5: ChartDisplay.LegendPosition = ChartDock.Floating; break;
                }
                switch ((int)plist2.getProperty("LegendsPlacement"))
                {
                    case 1: ChartDisplay.LegendsPlacement = ChartPlacement.Outside; break;
                    case 2: ChartDisplay.LegendsPlacement = ChartPlacement.Inside; break;
                }
                switch ((int)plist2.getProperty("LegendAlignment"))
                {
                    case 1: ChartDisplay.LegendAlignment = ChartAlignment.Center; break;
                    case 2: ChartDisplay.LegendAlignment = ChartAlignment.Far; break;
                    case 3: ChartDisplay.LegendAlignment = ChartAlignment.Near; break;
                }
                // Because InitChartObject calls UpdateLook after EndConfig, these titles replace
                // any axis titles a subclass set there.
                ChartDisplay.PrimaryXAxis.Title = (string)plist.getProperty("XAxisTitle");
                ChartDisplay.PrimaryYAxis.Title = (string)plist.getProperty("YAxisTitle");



            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }

            ChartDisplay.EnableXZooming = true;
            ChartDisplay.EnableYZooming = true;
            ChartDisplay.GetVScrollBar(ChartDisplay.PrimaryYAxis).ZoomButton.Size = new Size(14, 14);
            ChartDisplay.GetHScrollBar(ChartDisplay.PrimaryXAxis).ZoomButton.Size = new Size(14, 14);
            // Zoom goes back to 1 each time the look is reapplied, which includes every property
            // change.
            ChartDisplay.ZoomFactorX = 1.0;
            ChartDisplay.ZoomFactorY = 1.0;
            ChartDisplay.Zooming.ShowBorder = true;
            ChartDisplay.Zooming.Border.Width = 1.0f;
            ChartDisplay.ZoomRight = Keys.Right;
            ChartDisplay.ZoomLeft = Keys.Left;
            ChartDisplay.ZoomUp = Keys.Up;
            ChartDisplay.ZoomDown = Keys.Down;
            ChartDisplay.ShowScrollBars = true;
            ChartDisplay.BackColor = Color.LightGray;
        }

        public vcCOM.IvcPropertyList GetReportObject()
        {
            return Report.GetReportObject();
        }

        public void UpdateAxisTimeRange(int end_index)
        {
            // With end_index 0 or more, the end is the last row's value in that column, which must
            // hold a DateTime; with no rows or a negative index the report end stays.
            DateTime start = Report.GetReporting().GetReportStart();
            DateTime end = Report.GetReporting().GetReportEnd();
            if (end_index >= 0)
            {
                int i = DT.Rows.Count - 1;
                if (i >= 0)
                {
                    end = (DateTime)DT.Rows[i][end_index];
                }
            }
            HistorySpan = end - start;

            if (HistorySpan < WindowSpan)
            {
                end = start.Add(WindowSpan);
            }
            else
            {
                end.Subtract(WindowSpan);
            }
            ChartDisplay.PrimaryXAxis.RangeType = ChartAxisRangeType.Auto;
            ChartDisplay.PrimaryYAxis.RangeType = ChartAxisRangeType.Auto;
            double xrange = ChartDisplay.PrimaryXAxis.Range.Max - ChartDisplay.PrimaryXAxis.Range.Min;
            // An empty or inverted range is widened to one unit so the axis has a width.
            if (xrange <= 0.0)
            {
                ChartDisplay.PrimaryXAxis.Range.Max = ChartDisplay.PrimaryXAxis.Range.Min + 1.0;
            }
            // More than 100 intervals are cut to five, so a range of 0 to 1000 gets an interval of
            // 200.
            if (ChartDisplay.PrimaryXAxis.Range.NumberOfIntervals > 100)
            {
                ChartDisplay.PrimaryXAxis.Range.Interval = xrange / 5.0;
            }

        }

        public void UpdateAxisIndexRange(int end_index)
        {
            // A non-negative end_index fixes the range from 0 to the last row's value in that
            // column, which must hold an int; with no rows it is 0 to 1. A negative index lets the
            // X axis auto-range.
            int start = 0;
            int end = 1;
            if (end_index >= 0)
            {
                int i = DT.Rows.Count - 1;
                if (i >= 0)
                {
                    end = (int)DT.Rows[i][end_index];
                }
                ChartDisplay.PrimaryXAxis.RangeType = ChartAxisRangeType.Set;
                ChartDisplay.PrimaryXAxis.Range = new MinMaxInfo((double)start, (double)end, 1.0);
            }
            else
            {
                ChartDisplay.PrimaryXAxis.RangeType = ChartAxisRangeType.Auto;
            }
            ChartDisplay.PrimaryYAxis.RangeType = ChartAxisRangeType.Auto;
        }

        public void InitChartObject()
        {
            // Series must exist before the look and range are applied, and UpdateLook's axis
            // titles replace those set in EndConfig.
            BeginConfig();
            EndConfig();
            UpdateLook();
            UpdateChart(-1, -1);

        }

        public void ZoomChartObject(double zoom_pos_x, double zoom_pos_y, double zoom_scale)
        {
            ChartDisplay.ZoomPositionX = zoom_pos_x;
            ChartDisplay.ZoomPositionY = zoom_pos_y;
            ChartDisplay.ZoomFactorX = zoom_scale;
            ChartDisplay.ZoomFactorY = zoom_scale;
        }

        public void BaseInitImplementation(ReportItem report, DataTable ds,
            ChartControl chart)
        {
            Report = report;
            ChartDisplay = chart;
            DT = ds;
            // The series list survives repeated calls, so series from an earlier setup can still
            // be cleared.
            if (DataSeries == null)
            {
                DataSeries = new ArrayList();
            }
            // Runs last because it reads the report's start and end through Report.
            InitHistory();

        }

        public ChartSeries NewSeries()
        {
            // The series is only recorded here; the caller adds it to the chart.
            ChartSeries NewSeries = new ChartSeries();

            DataSeries.Add(NewSeries);
            return NewSeries;

        }

        public void ClearSeriesModels()
        {
            foreach (ChartSeries MySeries in DataSeries)
            {
                ChartDisplay.Series.Remove(MySeries);
                MySeries.SeriesModel = null;
            }
            // Also removes series that reached the chart without NewSeries.
            ChartDisplay.Series.Clear();
            DataSeries.Clear();
        }

        public void BasePropertyValueChanged(string name, object value)
        {
            // The look is reapplied first, which also resets the zoom, and the subclass then sees
            // the updated chart.
            UpdateLook();
            PropertyValueChanged(name, value);
        }

        public virtual int ChartType
        {
            get
            {
                return 0;
            }
        }

        public virtual void PropertyValueChanged(string name, object value)
        {

        }

        public void BaseAdjustVisibleRange()
        {
            // This local DT holds the axis's date range and hides the table field of the same
            // name.
            ChartDateTimeRange DT = ChartDisplay.PrimaryXAxis.DateTimeRange;
            TimeSpan ts = (DT.End.Subtract(DT.Start));
            // The window span follows what is visible on the X axis before the subclass hook runs.
            WindowSpan = ts;
            AdjustVisibleRange();
        }



        #endregion Generic Methods

        #region Virtual Methods
        public virtual void AdjustVisibleRange()
        {
        }
        public virtual void ShowChart(bool show)
        {

        }

        public virtual void ClearData()
        {
            // Clears every row; the bar chart narrows this to one Display setting.
            DT.Clear();
        }

        public virtual void BeginConfig()
        {
            ClearSeriesModels();
        }

        public virtual void EndConfig()
        {


        }

        public virtual void UpdateChart(int column, int row)
        {
        }

        public virtual void TooltipHovering(ChartRegionMouseEventArgs e)
        {
        }
        #endregion Virtual Methods
    }
}
