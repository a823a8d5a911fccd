// Stand-in for the report objects the host application hands to the reporting add-in (the 3D host
// cannot be had here): a report's property list with its categories "Chart", "Options", "Report"
// and "Gantt", the reported items "Data" (made from the host's item templates) and "Refresh".
namespace vcCOM.Host
{
	public static class ReportObject
	{
		/// <summary>
		/// A new report as the host creates it; chartType is one of PropertyChartTypeValues.
		/// </summary>
		public static PropertyList Create(string title, PropertyChartTypeValues chartType)
		{
			PropertyList report = new PropertyList();

			PropertyList chart = Category(report, "Chart");
			chart.createPropertyOfType("String", "Title", title);
			Enumeration(chart, "ChartType", (int)chartType, new object[,] { { 1, "Line" }, { 2, "Pie" }, { 3, "Bar" }, { 4, "Gantt" } });
			chart.createPropertyOfType("String", "XAxisTitle", "Time");
			chart.createPropertyOfType("String", "YAxisTitle", "Values");

			PropertyList options = Category(report, "Options");
			options.createPropertyOfType("Boolean", "Display3D", false);
			options.createPropertyOfType("Boolean", "DisplayLegend", true);
			Enumeration(options, "LegendPosition", 1, new object[,] { { 1, "Right" }, { 2, "Bottom" }, { 3, "Top" }, { 4, "Left" }, { 5, "Floating" } });
			Enumeration(options, "LegendsPlacement", 1, new object[,] { { 1, "Outside" }, { 2, "Inside" } });
			Enumeration(options, "LegendAlignment", 1, new object[,] { { 1, "Center" }, { 2, "Far" }, { 3, "Near" } });
			options.createPropertyOfType("Boolean", "DisplayShadow", false);
			options.createPropertyOfType("Boolean", "DisplayStacked", false);

			PropertyList collect = Category(report, "Report");
			collect.createPropertyOfType("Integer", "FilterSamples", 1);
			Enumeration(collect, "Display", 1, new object[,] { { 1, "Clear On Reset" }, { 2, "Keep" } });

			PropertyList gantt = Category(report, "Gantt");
			gantt.createPropertyOfType("Boolean", "DisplayAllVisits", false);

			PropertyListListProperty data = (PropertyListListProperty)report.createPropertyOfType("List<PropertyList>", "Data", null);
			data.AddTemplate(Template("ReportComponentProperty", "Property", ""));
			data.AddTemplate(Template("ReportComponentState", "Component", ""));
			PropertyListTemplate all = Template("ReportAllComponentsProperty", "Property", "");
			all.Properties.createPropertyOfType("Integer", "DisplayMode", 1);
			data.AddTemplate(all);
			data.AddTemplate(Template("ReportGanttPartFlow", "Component", ""));

			report.createPropertyOfType("Boolean", "Refresh", false);
			return report;
		}

		private static PropertyList Category(PropertyList report, string name)
		{
			return (PropertyList)report.createPropertyOfType("PropertyList", name, null).Value;
		}

		private static void Enumeration(PropertyList list, string name, int value, object[,] labels)
		{
			IvcProperty property = list.createPropertyOfType("Enumeration<Integer>", name, value);
			property.setProperty("Domain", labels);
		}

		private static PropertyListTemplate Template(string name, string property, string value)
		{
			PropertyListTemplate template = new PropertyListTemplate(name, false);
			template.Properties.createPropertyOfType("String", property, value);
			return template;
		}
	}
}
