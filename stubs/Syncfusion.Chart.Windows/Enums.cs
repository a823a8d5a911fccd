// Plain stand-in for the Syncfusion chart's enums, brushes and small value types (only those 006_Reporting uses).
namespace Syncfusion.Drawing
{
    public enum GradientStyle { None, Horizontal, Vertical, ForwardDiagonal, BackwardDiagonal }

    public class BrushInfo
    {
        public BrushInfo(GradientStyle style, System.Drawing.Color foreColor, System.Drawing.Color backColor)
        {
            Style = style;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        public GradientStyle Style { get; private set; }
        public System.Drawing.Color ForeColor { get; private set; }
        public System.Drawing.Color BackColor { get; private set; }
    }
}

namespace Syncfusion.Windows.Forms.Chart
{
    public enum ChartDock { Left, Right, Top, Bottom, Floating }
    public enum ChartPlacement { Outside, Inside }
    public enum ChartAlignment { Near, Center, Far }
    public enum ChartAxisRangeType { Auto, Set }
    public enum ChartValueType { Double, DateTime, Category, Logarithmic, Custom }
    public enum ChartLabelIntersectAction { None, Rotate, MultipleRows, Wrap }
    /// <summary>
    /// Only a few series types are listed here; Syncfusion's ChartSeriesType has many more, such as
    /// Area, Scatter and Spline.
    /// </summary>
    public enum ChartSeriesType { Line, Column, Bar, Pie, Gantt, StackingColumn }
    public enum ChartPieType { None, OutSideRound, InSideRound, Bevel, Round }
    public enum ChartPieFillMode { AllPie, EveryPie }
    public enum ChartCustomPointType { ChartCoordinates, Pixel, Percent, PointFollow }
    public enum ChartTextOrientation { Up, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight, Center, Smart }
    public enum ChartOrientation { Horizontal, Vertical }

    /// <summary>
    /// An axis range; NumberOfIntervals follows from the span and the interval.
    /// </summary>
    public class MinMaxInfo
    {
        public MinMaxInfo(double min, double max, double interval)
        {
            Min = min;
            Max = max;
            Interval = interval;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Interval { get; set; }

        public int NumberOfIntervals
        {
            get { return Interval > 0 ? (int)System.Math.Ceiling((Max - Min) / Interval) : 0; }
        }
    }

    public class ChartDateTimeRange
    {
        public ChartDateTimeRange(System.DateTime start, System.DateTime end)
        {
            Start = start;
            End = end;
        }

        public System.DateTime Start { get; private set; }
        public System.DateTime End { get; private set; }
    }

    public class ChartFontInfo
    {
        public ChartFontInfo()
        {
            Facename = "Tahoma";
            Size = 8;
        }

        public string Facename { get; set; }
        public float Size { get; set; }
    }

    public class ChartLineInfo
    {
        public ChartLineInfo()
        {
            Color = System.Drawing.Color.Black;
            Width = 1.0f;
        }

        public System.Drawing.Color Color { get; set; }
        public System.Drawing.Drawing2D.DashStyle DashStyle { get; set; }
        public float Width { get; set; }
    }

    public class ChartRegion
    {
        public ChartRegion(int seriesIndex, int pointIndex)
        {
            SeriesIndex = seriesIndex;
            PointIndex = pointIndex;
        }

        public int SeriesIndex { get; private set; }
        public int PointIndex { get; private set; }
        public string ToolTip { get; set; }
    }

    public class ChartRegionMouseEventArgs : System.EventArgs
    {
        public ChartRegionMouseEventArgs(ChartRegion region)
        {
            Region = region;
        }

        public ChartRegion Region { get; private set; }
    }

    public delegate void ChartRegionMouseEventHandler(object sender, ChartRegionMouseEventArgs e);

    public class ChartFormatAxisLabelEventArgs : System.EventArgs
    {
        public ChartOrientation AxisOrientation { get; set; }
        public double Value { get; set; }
        public System.DateTime ValueAsDate { get { return System.DateTime.FromOADate(Value); } }
        public string Label { get; set; }
        public bool Handled { get; set; }
    }
}
