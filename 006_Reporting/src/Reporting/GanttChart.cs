/*
 * Draws a Gantt chart from the rows of the shared table DT, with a yellow scheduled bar behind a
 * blue actual bar and a text label after each pair. EndConfig builds both series and all labels
 * from the table, UpdateChart adds the label for one new row, and ClearData empties the table and
 * labels. Column 0 places each bar, columns 1 and 2 are the actual start and end, 6 and 7 the
 * scheduled start and end, 4 the row name and 5 the tooltip heading. Later steps address the
 * scheduled series as Series[0] and the actual one as Series[1], relying on EndConfig's order of
 * adding them.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Syncfusion;
using Syncfusion.Windows.Forms.Chart;

using vcCOM;
using vcPropertycom;

namespace Reporting
{
    [ComVisible(false)]
    class GanttChart : BaseChart
    {
        public override int ChartType
        {
            get { return 4; }
        }
        public override void ShowChart(bool show)
        {
            // The show flag is not consulted; when SimTime reads 0 the stored rows and labels are
            // dropped so the chart starts empty. The cast assumes SimTime comes back as a double.
            double simTime = (double)Report.Application.getProperty("SimTime");
            if (simTime == 0)
                ClearData();
        }

        /// <summary>
        /// Clears the current data in storage
        /// Clears the associated series as well
        /// </summary>
        public override void ClearData()
        {
            // Labels live apart from the table, so both must be emptied or stale names would stay
            // on screen.
            DT.Clear();
            ChartDisplay.CustomPoints.Clear();
        }

        public override void EndConfig()
        {
            ClearSeriesModels();
            // Old labels are removed before being rebuilt below, so repeated calls do not stack
            // duplicates.
            ChartDisplay.CustomPoints.Clear();

            IvcPropertyList2 category = Report.GetCategoryProperty("Gantt");
            bool displayAllVisits = (bool)category.getProperty("DisplayAllVisits");

            // Create a gantt series containing the schedule time added in the
            // background of the actual time bar
            ChartSeries serieSch = NewSeries();
            serieSch.Name = "Scheduled";
            serieSch.LegendName = "Scheduled";
            serieSch.Type = ChartSeriesType.Gantt;
            serieSch.Style.PointWidth = .3f;

            // Binds the scheduled series to the table: column 0 places each bar and columns 6 and
            // 7 give its start and end.
            ChartDataBindModel model2 = new ChartDataBindModel(DT.DataSet, DT.TableName);
            model2.XName = DT.Columns[0].ColumnName;
            model2.YNames = new string[2] {DT.Columns[6].ColumnName,DT.Columns[7].ColumnName};
            serieSch.SeriesModel = model2;

            ChartDisplay.Series.Add(serieSch);
                        
            ChartDisplay.Series[0].Style.Interior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.ForwardDiagonal, System.Drawing.Color.Yellow, System.Drawing.Color.Yellow);
            ChartDisplay.Series[0].Style.Border.Color = System.Drawing.Color.Black;
            // PropertyValueChanged applies the same 0.3 and 0.9 widths when the setting changes,
            // so the two places must stay in step.
            if (!displayAllVisits)
            {
                // so it looks like a lot of gantt charts,
                ChartDisplay.Series[0].Style.PointWidth = .3f;
            }
            else
            {
                // so all of the visits show up in the background
                ChartDisplay.Series[0].Style.PointWidth = .9f;                
            }

            // Create a gantt series containing the actual time for the first bar
            ChartSeries serieActual = NewSeries();
            serieActual.Name = "Actual";
            serieActual.LegendName = "Actual";
            serieActual.Type = ChartSeriesType.Gantt;
            serieActual.Style.PointWidth = .3f;
            
            ChartDataBindModel model = new ChartDataBindModel(DT.DataSet, DT.TableName);
            model.XName = DT.Columns[0].ColumnName;
            // Columns 1 and 2 hold the actual start and end.
            model.YNames = new string[2] { DT.Columns[1].ColumnName, DT.Columns[2].ColumnName };
            serieActual.SeriesModel = model;

            ChartDisplay.Series.Add(serieActual);

            ChartDisplay.Series[1].Style.Interior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.ForwardDiagonal,System.Drawing.Color.Blue,System.Drawing.Color.Blue);
            ChartDisplay.Series[1].Style.Border.Color = System.Drawing.Color.Black;
            ChartDisplay.Series[1].Style.PointWidth = .9f;

            // Add animal names next to the bars as text points
            // Somehow the custom point needs to know about the scheduled bar as well
            for (int i = 0; i < ChartDisplay.Series[1].Points.Count; i++)
            {
                // Each point index serves as a row of DT and as a point of Series[0], so the
                // scheduled series needs at least as many points as the actual one.
                ChartCustomPoint cp = new ChartCustomPoint();
                cp.XValue = ChartDisplay.Series[1].Points[i].X;
                cp.YValue = ChartDisplay.Series[1].Points[i].YValues[1];
                // The label goes after whichever bar ends later: if the actual bar ends at 10:05
                // and the scheduled one at 10:10, the label is placed at 10:10 so it clears both
                // bars.
                if (ChartDisplay.Series[0].Points[i].YValues[1] > cp.YValue)
                {
                    cp.YValue = ChartDisplay.Series[0].Points[i].YValues[1];
                }

                cp.CustomType = ChartCustomPointType.ChartCoordinates;
                cp.Text = (string)DT.Rows[i][4];
                cp.Alignment = ChartTextOrientation.DownRight;
                cp.Offset = .1f;
                cp.Color = System.Drawing.Color.Black;
                cp.Font.Facename = "Tahoma";
                cp.Font.Size = 7;

                ChartDisplay.CustomPoints.Add(cp);
            }

            ChartDisplay.PrimaryYAxis.RangeType = ChartAxisRangeType.Auto;

            // x Axis
            ChartDisplay.PrimaryXAxis.ValueType = ChartValueType.DateTime;
            ChartDisplay.PrimaryXAxis.DateTimeFormat = "T";
            ChartDisplay.PrimaryXAxis.RoundingPlaces = 12;
            ChartDisplay.PrimaryXAxis.LabelIntersectAction = ChartLabelIntersectAction.MultipleRows;
            // y Axis
            ChartDisplay.PrimaryYAxis.Inversed = true;
                            
            ChartDisplay.PrimaryXAxis.GridLineType.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            ChartDisplay.PrimaryYAxis.GridLineType.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

            ChartDisplay.Text = DT.TableName;
        }

        public override void PropertyValueChanged(string name, object value)
        {
            // Only DisplayAllVisits is handled, and value must be a boxed bool or the cast throws.
            if (name == "DisplayAllVisits")
            {
                // Update the visits in the background to show the scheduled time
                // more solidly
                if (!(bool)value)
                {
                    ChartDisplay.Series[0].Style.PointWidth = .3f;
                }
                else
                {
                    ChartDisplay.Series[0].Style.PointWidth = .9f;
                }
            }            
        }

        private void ChartDisplay_ChartFormatAxisLabel(object sender, ChartFormatAxisLabelEventArgs e)
        {
            // Vertical-axis values are treated as row indexes: from 0 up to the number of actual
            // points a value gets that row's name from column 4, otherwise an empty label. With 3
            // rows, 2 shows the third name and 3 shows nothing.
            if (e.AxisOrientation == ChartOrientation.Vertical)
            {
                // Would prefer to use the intersectrange property but it does not seem to work
                if (e.Value >= 0 && e.Value < ChartDisplay.Series[1].Points.Count)
                    e.Label = (string)DT.Rows[(int)e.Value][4];
                else
                    e.Label = String.Empty;
            }
            else
            {
                // Other labels show the value as a time in the current culture's long time
                // pattern.
                e.Label = e.ValueAsDate.ToString("T");
            }
            // Marking the event handled makes the chart keep the label set here.
            e.Handled = true;
        }

        public override void UpdateChart(int column, int row)
        {
            // A negative row adds nothing; otherwise the row's label is built by the same
            // later-end rule as in EndConfig.
            if (row >= 0)
            {
                ChartCustomPoint cp = new ChartCustomPoint();
                cp.XValue = ChartDisplay.Series[1].Points[row].X;
                cp.YValue = ChartDisplay.Series[1].Points[row].YValues[1];
                if (ChartDisplay.Series[0].Points[row].YValues[1] > cp.YValue)
                {
                    cp.YValue = ChartDisplay.Series[0].Points[row].YValues[1];
                }

                cp.CustomType = ChartCustomPointType.ChartCoordinates;
                cp.Text = (string)DT.Rows[row][4];
                cp.Alignment = ChartTextOrientation.DownRight;
                cp.Offset = .1f;
                cp.Color = System.Drawing.Color.Black;
                cp.Font.Facename = "Tahoma";
                cp.Font.Size = 7;

                ChartDisplay.CustomPoints.Add(cp);

                // because the number of entries changed, we
                // need to update the time range
                UpdateAxisTimeRange((int)AxisType.YAxis);
            }
        }
        public override void TooltipHovering(ChartRegionMouseEventArgs e)
        {
            // Hovering outside a series leaves the tooltip alone; otherwise the point index is
            // used directly as the DT row.
            if (e.Region.SeriesIndex >= 0)
            {
                DateTime StartTime = (DateTime)DT.Rows[e.Region.PointIndex][1];

                DateTime EndTime = (DateTime)DT.Rows[e.Region.PointIndex][2];

                TimeSpan Duration = EndTime - StartTime;

                DateTime StartTimeSch = (DateTime)DT.Rows[e.Region.PointIndex][6];

                DateTime EndTimeSch = (DateTime)DT.Rows[e.Region.PointIndex][7];

                TimeSpan DurationSch = EndTimeSch - StartTimeSch;

                // Scheduled times appear only when the scheduled span is positive, so a row with
                // equal or reversed scheduled times shows just the actual start, end and duration
                // under the column 5 heading.
                if (DurationSch.TotalSeconds > 0)
                    e.Region.ToolTip = String.Format("{0}\n Start: {1}\n End: {2}\n Duration: {3}\n Scheduled Start: {4}\n Scheduled End: {5}\n Scheduled Duration: {6}", DT.Rows[e.Region.PointIndex][5], StartTime, EndTime, Duration, StartTimeSch,EndTimeSch,DurationSch);
                else
                    e.Region.ToolTip = String.Format("{0}\n Start: {1}\n End: {2}\n Duration: {3}", DT.Rows[e.Region.PointIndex][5], StartTime, EndTime, Duration);
            }
        }
    }
}
