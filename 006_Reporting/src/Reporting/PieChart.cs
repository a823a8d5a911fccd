/*
 * Draws a report table as a single Syncfusion pie series, taking categories from column 0, slice
 * values from column 1 and label text from column 2. EndConfig rebuilds the series from scratch
 * once the report's columns are set up. UpdateChart only rewrites the point labels when data
 * arrives, and TooltipHovering builds hover text from the same table. Rows and points are matched
 * by position, so row n labels point n.
 */
using System;
using System.Data;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using vcCOM;

using TelveVo.Radical.Reports;

namespace Reporting
{
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    class PieChart: BaseChart
    {
        public override int ChartType
        {
            get { return 2; }
        }

        public override void ClearData()
        {

        }

        public override void BeginConfig()
        {
            ClearSeriesModels();
        }

        public override void EndConfig()
        {
            vcCOM.IvcPropertyList2 options = Report.GetCategoryProperty("Options");
            bool displayShadow = (bool)options.getProperty("DisplayShadow");

            ClearSeriesModels();
            ChartDisplay.CustomPoints.Clear();
            ChartDisplay.Indexed = false;

            Syncfusion.Windows.Forms.Chart.ChartSeries series = NewSeries();

            Syncfusion.Windows.Forms.Chart.ChartDataBindModel model = null;
            model = new Syncfusion.Windows.Forms.Chart.ChartDataBindModel(DT.DataSet, DT.TableName);
            // Only the first three columns are used; any further columns are ignored.
            DataColumn dataYColumn = DT.Columns[1];
            model.XName = DT.Columns[0].ColumnName;
            model.YNames = new string[] { dataYColumn.ColumnName };
            series.OptimizePiePointPositions = true;
            series.Type = Syncfusion.Windows.Forms.Chart.ChartSeriesType.Pie;
            series.Name = dataYColumn.ColumnName;
            series.Text = series.Name;
            series.SeriesModel = model;
            series.Style.DisplayShadow = displayShadow;
            ChartDisplay.Series.Add(series);

            for (int point = 0; point < series.Points.Count; point++)
            {
                DataRow row = DT.Rows[point];
                series.Styles[point].Border.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                // The value is printed with one decimal and a literal percent sign, without
                // scaling: a row labelled "Parts" with 12.345 reads "Parts 12.3%".
                series.Styles[point].Text = string.Format("{0} {1:F1}%", (string)row[2], series.Points[point].YValues[0]);
            }

            series.Style.DisplayText = true;
            series.Style.Font.Size = 8;
            ChartDisplay.Series[0].ShowTicks = true;
            ChartDisplay.Text = DT.TableName;


            ChartDisplay.Series[0].ConfigItems.PieItem.PieType = Syncfusion.Windows.Forms.Chart.ChartPieType.OutSideRound;
            ChartDisplay.Series[0].ConfigItems.PieItem.FillMode = Syncfusion.Windows.Forms.Chart.ChartPieFillMode.AllPie;
            ChartDisplay.Series[0].ConfigItems.PieItem.HeightByAreaDepth = false;
            ChartDisplay.Series[0].ConfigItems.PieItem.HeightCoeficient = 0.1f;
        }

        /// <summary>
        /// Ignores column and row and relabels every point of series 0, which EndConfig must
        /// already have added.
        /// </summary>
        public override void UpdateChart(int column, int row)
        {
            Syncfusion.Windows.Forms.Chart.ChartSeries series = ChartDisplay.Series[0];

            for (int point = 0; point < series.Points.Count; point++)
            {
                DataRow dataRow = DT.Rows[point];
                series.Styles[point].Border.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                series.Styles[point].Text = string.Format("{0} {1:F1}%", (string)dataRow[2], series.Points[point].YValues[0]);
            }
        }

        public override void TooltipHovering(Syncfusion.Windows.Forms.Chart.ChartRegionMouseEventArgs e)
        {
            // A tooltip is set only over a real slice of a table with at least three columns whose
            // row exists; it shows the label and the raw value to one decimal, with no percent
            // sign.
            if ((e.Region.SeriesIndex >= 0) && (DT.Columns.Count > 2) && (DT.Rows.Count > e.Region.PointIndex))
            { 
                e.Region.ToolTip = string.Format("{0} {1:F1}", DT.Rows[e.Region.PointIndex][2], DT.Rows[e.Region.PointIndex][1]);
            }
        }
    }
}
