/*
 * Runs the reporting back end through the calls a host makes: a Reporting object started for a
 * one-hour simulation, report items set up from pairs of column name and type code, rows added and
 * updated, and the chart classes bound to an item's table and a ChartControl. NewReport, Configure
 * and Time hold the shared setup. Each test builds its own Reporting, so no state passes from one
 * test to the next. The order is StartReporting, then SimulationStart, then CreateReportItem, then
 * BeginConfig, AddColumn and EndConfig before any rows, and BaseInitImplementation before any
 * other chart call.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using global::Reporting;
using NPOI.HSSF.UserModel;
using PdfSharp.Pdf.IO;
using Syncfusion.Windows.Forms.Chart;
using TelveVo.Radical.Reports;
using vcCOM;
using vcCOM.Host;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// Drives Reporting and ReportItem as the host does, with the host's report objects from the
    /// Interop.vcCOM stand-in, and the chart classes as the report window does (WPF can't run here).
    /// </summary>
    public class ReportingTests
    {
        /// <summary>
        /// Every relative-time expectation is built from Start, the simulation's beginning. For
        /// example, a relative value of 90.5 is expected back as Start.AddSeconds(90.5).
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 12, 14, 10, 0, 0);

        /// <summary>
        /// Splits a moment into the six-element array that SimulationStart takes, with seconds and
        /// milliseconds joined into one double. For example, 1 second and 250 milliseconds give a
        /// last element of 1 + 250 / 1000.0 = 1.25.
        /// </summary>
        static object[] Time(DateTime t)
        {
            return new object[] { t.Year, t.Month, t.Day, t.Hour, t.Minute, (double)t.Second + t.Millisecond / 1000.0 };
        }

        /// <summary>
        /// A started simulation (10:00 to 11:00) with one report item of the given chart type.
        /// </summary>
        static ReportItem NewReport(string name, PropertyChartTypeValues type, vcCOM.Scene.Application app = null)
        {
            var reporting = new TelveVo.Radical.Reports.Reporting();
            // A caller-given Application lets a test change host properties later, as the
            // line-chart test does with SimTime. Without one, a fresh Application is made.
            reporting.StartReporting(app ?? new vcCOM.Scene.Application(), IntPtr.Zero);
            // The simulation runs from Start to one hour later, so this item's relative-time
            // columns are read as offsets from Start.
            reporting.SimulationStart(Time(Start), Time(Start.AddHours(1)));
            // The item name is also used as the ReportObject's name. The item is then fetched back
            // by that name and cast to reach ReportItem's members.
            reporting.CreateReportItem(name, ReportObject.Create(name, type), "ReportChart");
            return (ReportItem)reporting.GetReportItem(name);
        }

        /// <summary>
        /// Takes alternating name and type-code arguments. For example, ("Time", 6, "Speed", 2)
        /// adds a relative-time column and a float column. An odd count makes columns[i + 1] run
        /// past the end, and a non-string name or a non-int code fails the casts.
        /// </summary>
        static void Configure(ReportItem item, params object[] columns)
        {
            // The AddColumn calls sit between BeginConfig and EndConfig, in the order the host
            // sends them.
            item.BeginConfig();
            for (int i = 0; i < columns.Length; i += 2)
                item.AddColumn((string)columns[i], (int)columns[i + 1]);
            item.EndConfig();
        }

        /// <summary>
        /// The tests store chart settings such as FilterSamples, Display and DisplayAllVisits in
        /// the categories this returns.
        /// </summary>
        static IvcPropertyList Category(ReportItem item, string name)
        {
            return item.GetCategoryProperty(name);
        }

        [Fact]
        public void ReportItemsOfEachTypeAreCreatedListedFoundAndDeleted()
        {
            var reporting = new TelveVo.Radical.Reports.Reporting();
            string[] types = { "ReportChart", "ReportBom", "ReportImage", "ReportComposite" };
            // One item per type, named after the type with a 1 appended, so the listing order can
            // be checked against types.
            foreach (string type in types)
                reporting.CreateReportItem(type + "1", ReportObject.Create(type, PropertyChartTypeValues.CHART_TYPE_LINE), type);
            // A second CreateReportItem under an existing name. The asserts below expect the first
            // item to be kept, still of type ReportBom, and no fifth entry in the list.
            reporting.CreateReportItem("ReportBom1", ReportObject.Create("again", PropertyChartTypeValues.CHART_TYPE_PIE), "ReportChart");

            // The select-report dialog lists GetReportList's items of one type.
            var list = (ObservableCollection<ReportItem>)reporting.GetReportList();
            // The list keeps creation order.
            Assert.Equal(types, list.Select(r => r.GetReportType()));
            Assert.Equal(new[] { "ReportBom1" }, list.Where(r => r.GetReportType() == "ReportBom").Select(r => r.Name));
            ReportItem bom = (ReportItem)reporting.GetReportItem("ReportBom1");
            // Each item's table is named after the item.
            Assert.Equal("ReportBom1", bom.GetTable().TableName);
            // The chart Title comes from the name given to ReportObject.Create, which here is the
            // type string.
            Assert.Equal("ReportBom", bom.GetCategoryProperty("Chart").getProperty("Title"));

            reporting.DeleteReportItem("ReportBom1");
            Assert.Null(reporting.GetReportItem("ReportBom1"));
            // The collection taken before the delete shrinks as well, so GetReportList returns the
            // live collection.
            Assert.Equal(3, list.Count);
            // Deleting takes the table out of its DataSet, which leaves a held reference pointing
            // at a standalone table.
            Assert.Null(bom.GetTable().DataSet);
            // An unknown name gives null instead of an exception.
            Assert.Null(reporting.GetReportItem("missing"));
        }

        [Fact]
        public void ColumnsOfEveryTypeTakeRowsThatAreUpdatedAndCleared()
        {
            ReportItem item = NewReport("All", PropertyChartTypeValues.CHART_TYPE_LINE);
            // Codes 1 to 8 map to the column types asserted below. Code 6 is a DateTime filled
            // from seconds relative to Start, code 7 a byte array, and code 8 an int, like code 1.
            Configure(item, "Int", 1, "Float", 2, "Bool", 3, "Text", 4, "Date", 5, "Relative", 6, "Rgb", 7, "Int32", 8);
            DataTable table = item.GetTable();
            Assert.Equal(new[] { typeof(int), typeof(float), typeof(bool), typeof(string), typeof(DateTime), typeof(DateTime), typeof(byte[]), typeof(int) },
                table.Columns.Cast<DataColumn>().Select(c => c.DataType));

            DateTime date = new DateTime(2020, 5, 6);
            item.AddDataRow(new object[] { 1, 2.5f, true, "a", date, 90.5, null, 8 });
            // The relative 90.5 is stored as Start plus 90.5 seconds, and the null in the
            // byte-array column is stored as DBNull.
            Assert.Equal(new object[] { 1, 2.5f, true, "a", date, Start.AddSeconds(90.5), DBNull.Value, 8 }, table.Rows[0].ItemArray);

            item.UpdateDataRow(0, new object[] { 2, 3.5f, false, "b", date, 30.0, null, 9 });
            // An index past the last row (7, while only row 0 exists) appends a new row instead of
            // failing, so the table ends with two rows.
            item.UpdateDataRow(7, new object[] { 3, 4.5f, true, "c", date, 60.0, null, 10 });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("b", table.Rows[0]["Text"]);
            Assert.Equal(Start.AddSeconds(60), table.Rows[1]["Relative"]);

            // UpdateDataColumn replaces one column's values row by row and converts relative
            // seconds the same way AddDataRow does.
            item.UpdateDataColumn(5, new object[] { 1.0, 2.0 });
            item.UpdateDataColumn(3, new object[] { "x", "y" });
            Assert.Equal(new object[] { Start.AddSeconds(1), Start.AddSeconds(2) }, table.Rows.Cast<DataRow>().Select(r => r[5]));
            Assert.Equal(new object[] { "x", "y" }, table.Rows.Cast<DataRow>().Select(r => r[3]));

            // After ClearAll the host adds new columns; their type codes are the new ones.
            item.ClearAll();
            // ClearAll empties the same DataTable object rather than replacing it, so the
            // reference taken earlier still shows the result.
            Assert.Empty(table.Columns);
            Assert.Empty(table.Rows);
            item.AddColumn("Relative", 6);
            item.AddDataRow(new object[] { 5.0 });
            Assert.Equal(Start.AddSeconds(5), table.Rows[0][0]);
            // A relative time may come as an int too.
            item.AddDataRow(new object[] { 7 });
            // Doubles and ints go through the same relative-time rule. The ints 1 and 2 become
            // Start plus 1 second and Start plus 2 seconds.
            item.UpdateDataColumn(0, new object[] { 1, 2 });
            Assert.Equal(new object[] { Start.AddSeconds(1), Start.AddSeconds(2) }, table.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void LineChartSmoothsItsSeriesWithTheMovingAverageAndClearsOnANewSimulation()
        {
            var app = new vcCOM.Scene.Application();
            ReportItem item = NewReport("Speed", PropertyChartTypeValues.CHART_TYPE_LINE, app);
            // FilterSamples is set before the chart is built, so the series starts with a
            // three-sample window.
            Category(item, "Report").setProperty("FilterSamples", 3);
            Configure(item, "Time", 6, "Speed", 2, "Load", 1);
            var control = new ChartControl();
            var chart = new LineChart();
            // BaseInitImplementation binds the chart to the item, its table and the control.
            // InitChartObject then gives one series per value column, named as asserted below.
            chart.BaseInitImplementation(item, item.GetTable(), control);
            chart.InitChartObject();

            double[] values = { 2, 4, 6, 8 };
            for (int i = 0; i < values.Length; i++)
            {
                // Each row is pushed to the chart right after it is added. The times are 0, 10, 20
                // and 30 seconds.
                item.AddDataRow(new object[] { 10.0 * i, (float)values[i], i });
                chart.UpdateChart(-1, i);
            }
            Assert.Equal(new[] { "Speed", "Load" }, control.Series.Select(s => s.Name));
            ChartSeries speed = control.Series[0];
            Assert.IsType<FilterDataModel>(speed.SeriesModel);
            // With a window of three, the points are 2, then (2+4)/2 = 3, then (2+4+6)/3 = 4, then
            // (4+6+8)/3 = 6. The first points average fewer samples until the window fills.
            Assert.Equal(new[] { 2.0, 3.0, 4.0, 6.0 }, Enumerable.Range(0, 4).Select(i => speed.Points[i].YValues[0]));
            // X values are OLE Automation dates of Start plus the relative time, compared to six
            // decimal places. Here that is Start plus 30 seconds.
            Assert.Equal(Start.AddSeconds(30).ToOADate(), speed.Points[3].X, 6);
            Assert.Equal("Speed", control.Text);

            // A new filter size starts the average over for the points that follow.
            chart.BasePropertyValueChanged("FilterSamples", 2);
            item.AddDataRow(new object[] { 40.0, 10f, 4 });
            // With the new window of two, the first point after the change is 10 on its own, not
            // (8 + 10) / 2 = 9.
            Assert.Equal(10.0, speed.Points[4].YValues[0]);

            // With SimTime at 12, ShowChart keeps all five points. With SimTime back at 0, it
            // drops them all.
            app.setProperty("SimTime", 12.0);
            chart.ShowChart(true);
            Assert.Equal(5, speed.Points.Count);
            app.setProperty("SimTime", 0.0);
            chart.ShowChart(true);
            Assert.Equal(0, speed.Points.Count);
        }

        [Fact]
        public void PieChartLabelsEachSliceWithItsNameAndValue()
        {
            ReportItem item = NewReport("States", PropertyChartTypeValues.CHART_TYPE_PIE);
            Configure(item, "State", 4, "Percent", 2, "Label", 4);
            var control = new ChartControl();
            var chart = new PieChart();
            chart.BaseInitImplementation(item, item.GetTable(), control);
            // This row goes in before EndConfig and the next one after it. Both slices are
            // labelled below, so rows already in the table at EndConfig are drawn too.
            item.AddDataRow(new object[] { "Idle", 12.5f, "Idle" });
            chart.EndConfig();
            item.AddDataRow(new object[] { "Busy", 87.5f, "Busy" });
            chart.UpdateChart(-1, 1);

            ChartSeries pie = control.Series.Single();
            Assert.Equal(ChartSeriesType.Pie, pie.Type);
            // Slice labels are formatted with the current culture to one decimal, followed by a
            // space-free percent sign.
            Assert.Equal(string.Format("Idle {0:F1}%", 12.5), pie.Styles[0].Text);
            Assert.Equal(string.Format("Busy {0:F1}%", 87.5), pie.Styles[1].Text);
            var hover = new ChartRegionMouseEventArgs(new ChartRegion(0, 1));
            chart.TooltipHovering(hover);
            // The tooltip gives the value without the percent sign.
            Assert.Equal(string.Format("Busy {0:F1}", 87.5f), hover.Region.ToolTip);
        }

        [Fact]
        public void BarChartMakesAColumnSeriesPerValueOnATimeAxisAndClearsByTheDisplaySetting()
        {
            ReportItem item = NewReport("Output", PropertyChartTypeValues.CHART_TYPE_BAR);
            // Code 5 makes the first column an absolute DateTime, which the chart turns into a
            // DateTime X axis.
            Configure(item, "Time", 5, "Parts", 1, "Scrap", 1);
            var control = new ChartControl();
            var chart = new BarChart();
            chart.BaseInitImplementation(item, item.GetTable(), control);
            chart.InitChartObject();
            // One row at Start plus five minutes, with 7 in Parts and 1 in Scrap. Each value
            // column gets its own Column series.
            item.AddDataRow(new object[] { Start.AddMinutes(5), 7, 1 });
            chart.UpdateChart(-1, 0);

            Assert.Equal(new[] { "Parts", "Scrap" }, control.Series.Select(s => s.Name));
            Assert.All(control.Series, s => Assert.Equal(ChartSeriesType.Column, s.Type));
            Assert.Equal(ChartValueType.DateTime, control.PrimaryXAxis.ValueType);
            Assert.Equal(7.0, control.Series[0].Points[0].YValues[0]);

            // ClearData follows the Display setting read from the Report category. With 2 the row
            // stays; with 1 the table is emptied.
            Category(item, "Report").setProperty("Display", 2);
            chart.ClearData();
            Assert.Equal(1, item.GetTable().Rows.Count);
            Category(item, "Report").setProperty("Display", 1);
            chart.ClearData();
            Assert.Equal(0, item.GetTable().Rows.Count);
        }

        [Fact]
        public void GanttChartPlacesEachNameAfterTheLaterOfItsActualAndScheduledEnd()
        {
            ReportItem item = NewReport("Visits", PropertyChartTypeValues.CHART_TYPE_GANTT);
            // Start, End, SchedStart and SchedEnd are relative times (code 6), so each becomes
            // Start plus that many seconds.
            Configure(item, "Row", 1, "Start", 6, "End", 6, "Part", 4, "Label", 4, "Name", 4, "SchedStart", 6, "SchedEnd", 6);
            var control = new ChartControl();
            var chart = new GanttChart();
            chart.BaseInitImplementation(item, item.GetTable(), control);
            item.AddDataRow(new object[] { 0, 0.0, 300.0, "p", "Cow 1", "Cow 1", 0.0, 1200.0 });
            chart.EndConfig();
            // Cow 1 ends at 300 s but is scheduled until 1200 s. Cow 2 ends at 900 s against 600 s
            // scheduled.
            item.AddDataRow(new object[] { 1, 100.0, 900.0, "p", "Cow 2", "Cow 2", 100.0, 600.0 });
            chart.UpdateChart(-1, 1);

            Assert.Equal(new[] { "Scheduled", "Actual" }, control.Series.Select(s => s.Name));
            Assert.Equal(new[] { "Cow 1", "Cow 2" }, control.CustomPoints.Select(p => p.Text));
            // Each name sits at the later of its two ends: max(300, 1200) = 1200 s for Cow 1 and
            // max(900, 600) = 900 s for Cow 2.
            Assert.Equal(Start.AddSeconds(1200).ToOADate(), control.CustomPoints[0].YValue, 6);
            Assert.Equal(Start.AddSeconds(900).ToOADate(), control.CustomPoints[1].YValue, 6);

            Assert.Equal(0.3f, control.Series[0].Style.PointWidth);
            // The setting is written to the Gantt category and then reported to the chart. After
            // that, the Scheduled series' point width goes from 0.3 to 0.9.
            Category(item, "Gantt").setProperty("DisplayAllVisits", true);
            chart.BasePropertyValueChanged("DisplayAllVisits", true);
            Assert.Equal(0.9f, control.Series[0].Style.PointWidth);

            var hover = new ChartRegionMouseEventArgs(new ChartRegion(1, 0));
            chart.TooltipHovering(hover);
            // The tooltip includes the scheduled end as a DateTime formatted with the current
            // culture.
            Assert.Contains("Scheduled End: " + Start.AddSeconds(1200), hover.Region.ToolTip);
        }

        [Fact]
        public void AReportTableIsExportedToCsvSchemaDataExcelAndPdf()
        {
            ReportItem item = NewReport("Log", PropertyChartTypeValues.CHART_TYPE_LINE);
            // A code 5 column takes absolute DateTime values, which go into the rows unchanged.
            Configure(item, "Time", 5, "Count", 1, "Speed", 2, "Name", 4, "Ok", 3);
            item.AddDataRow(new object[] { Start, 3, 1.5f, "a", true });
            item.AddDataRow(new object[] { Start.AddSeconds(1), 4, 2.5f, "b", false });
            item.AddDataRow(new object[] { Start.AddSeconds(2), 5, 3.5f, "c;\"d\"", true });
            DataTable table = item.GetTable();
            string dir = Path.Combine(Path.GetTempPath(), "reporting-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "log");

            // ExportCsv appends .csv to the path it is given and separates fields with semicolons.
            // Dates and floats are written with the current culture.
            Exporters.ExportCsv(table, path);
            string[] lines = File.ReadAllLines(path + ".csv");
            Assert.Equal("Time;Count;Speed;Name;Ok", lines[0]);
            Assert.Equal(Start.ToString() + ";3;" + 1.5f.ToString() + ";a;", lines[1]);
            // A field holding the separator or quotes is wrapped in quotes, with each inner quote
            // doubled: c;"d" becomes "c;""d""".
            Assert.EndsWith(";\"c;\"\"d\"\"\";", lines[3]);

            // Schema and data go to separate .xsd and .xml files. Reading them back restores the
            // float column type and the row values.
            Exporters.ExportSchema(table.DataSet, path);
            Exporters.ExportData(table.DataSet, path);
            var copy = new DataSet();
            copy.ReadXmlSchema(path + ".xsd");
            Assert.Equal(typeof(float), copy.Tables["Log"].Columns["Speed"].DataType);
            copy = new DataSet();
            copy.ReadXml(path + ".xml");
            Assert.Equal(table.Rows[1].ItemArray, copy.Tables["Log"].Rows[1].ItemArray);

            Exporters.ExportExcel(table, path);
            using (var stream = File.OpenRead(path + ".xls"))
            {
                // Row 0 of the sheet holds the headers, so the table's row 1 is sheet row 2. The
                // Time cell reads back as a date.
                var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal("Speed", sheet.GetRow(0).GetCell(2).StringCellValue);
                Assert.Equal(Start.AddSeconds(1), sheet.GetRow(2).GetCell(0).DateCellValue);
                Assert.Equal(4.0, sheet.GetRow(2).GetCell(1).NumericCellValue);
                Assert.Equal("b", sheet.GetRow(2).GetCell(3).StringCellValue);
            }

            var control = new ChartControl();
            var chart = new LineChart();
            chart.BaseInitImplementation(item, table, control);
            chart.InitChartObject();
            // Unlike the other exporters, this one is given the full file name with its extension.
            Exporters.ExportPdf(control, path + ".PDF");
            var pdf = PdfReader.Open(path + ".PDF", PdfDocumentOpenMode.Import);
            Assert.Equal(1, pdf.PageCount);
            var resources = pdf.Pages[0].Elements.GetDictionary("/Resources");
            // The test expects a single page whose resources hold exactly one XObject.
            Assert.Single(resources.Elements.GetDictionary("/XObject").Elements);
            Directory.Delete(dir, true);
        }
    }
}
