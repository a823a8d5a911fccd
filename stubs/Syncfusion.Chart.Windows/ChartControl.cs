// Plain stand-in for the Syncfusion WinForms ChartControl and its axes: it keeps the settings it is
// given, reads its points from the series models and draws a simple line picture; it is no renderer.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Chart
{
    public class ChartSeriesCollection : Collection<ChartSeries>
    {
    }

    public class ChartCustomPointCollection : Collection<ChartCustomPoint>
    {
    }

    public class ChartLegend
    {
        public ChartLegend()
        {
            Visible = true;
        }

        public bool Visible { get; set; }
    }

    public class ChartZoomButton
    {
        public Size Size { get; set; }
    }

    public class ChartScrollBar
    {
        public ChartScrollBar()
        {
            ZoomButton = new ChartZoomButton();
        }

        public ChartZoomButton ZoomButton { get; private set; }
    }

    public class ChartZooming
    {
        public ChartZooming()
        {
            Border = new ChartLineInfo();
        }

        public bool ShowBorder { get; set; }
        public ChartLineInfo Border { get; private set; }
    }

    /// <summary>
    /// An axis. With RangeType Auto its Range is taken from the points of the chart's series (X
    /// values for the horizontal axis, Y values for the vertical one) at each read.
    /// </summary>
    public class ChartAxis
    {
        readonly ChartControl Chart;
        readonly bool Horizontal;
        MinMaxInfo range = new MinMaxInfo(0, 1, 1);

        internal ChartAxis(ChartControl chart, bool horizontal)
        {
            Chart = chart;
            Horizontal = horizontal;
            GridLineType = new ChartLineInfo();
            ScrollBar = new ChartScrollBar();
        }

        internal ChartScrollBar ScrollBar { get; private set; }
        public string Title { get; set; }
        public ChartAxisRangeType RangeType { get; set; }
        public ChartValueType ValueType { get; set; }
        public string DateTimeFormat { get; set; }
        public int RoundingPlaces { get; set; }
        public ChartLabelIntersectAction LabelIntersectAction { get; set; }
        public bool Inversed { get; set; }
        public ChartLineInfo GridLineType { get; private set; }

        public MinMaxInfo Range
        {
            get
            {
                if (RangeType == ChartAxisRangeType.Auto)
                    FitToPoints();
                return range;
            }
            set
            {
                range = value;
            }
        }

        public ChartDateTimeRange DateTimeRange
        {
            get { return new ChartDateTimeRange(DateTime.FromOADate(Range.Min), DateTime.FromOADate(Range.Max)); }
        }

        void FitToPoints()
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (ChartSeries series in Chart.Series)
            {
                for (int i = 0; i < series.Points.Count; i++)
                {
                    ChartPoint point = series.Points[i];
                    if (Horizontal)
                    {
                        min = Math.Min(min, point.X);
                        max = Math.Max(max, point.X);
                    }
                    else
                    {
                        foreach (double y in point.YValues)
                        {
                            min = Math.Min(min, y);
                            max = Math.Max(max, y);
                        }
                    }
                }
            }
            if (min > max)
            {
                min = 0;
                max = 1;
            }
            range.Min = min;
            range.Max = max;
            range.Interval = max > min ? (max - min) / 10.0 : 1.0;
        }
    }

    public class ChartControl : Control
    {
        public ChartControl()
        {
            Series = new ChartSeriesCollection();
            CustomPoints = new ChartCustomPointCollection();
            Legend = new ChartLegend();
            Zooming = new ChartZooming();
            PrimaryXAxis = new ChartAxis(this, true);
            PrimaryYAxis = new ChartAxis(this, false);
            Size = new Size(600, 400);
        }

        public ChartSeriesCollection Series { get; private set; }
        public ChartCustomPointCollection CustomPoints { get; private set; }
        public ChartAxis PrimaryXAxis { get; private set; }
        public ChartAxis PrimaryYAxis { get; private set; }
        public ChartLegend Legend { get; private set; }
        public ChartZooming Zooming { get; private set; }
        public ChartDock LegendPosition { get; set; }
        public ChartPlacement LegendsPlacement { get; set; }
        public ChartAlignment LegendAlignment { get; set; }
        public bool Series3D { get; set; }
        public bool Indexed { get; set; }
        public bool ShowToolTips { get; set; }
        /// <summary>
        /// ShowScrollBars and every setting below it, up to SmoothingMode, are only stored here,
        /// and so are LegendPosition, Series3D, Indexed and ShowToolTips above: Draw reads none of
        /// them, whereas the Syncfusion control acts on them when it draws, zooms and scrolls.
        /// </summary>
        public bool ShowScrollBars { get; set; }
        public bool EnableXZooming { get; set; }
        public bool EnableYZooming { get; set; }
        public double ZoomFactorX { get; set; }
        public double ZoomFactorY { get; set; }
        public double ZoomPositionX { get; set; }
        public double ZoomPositionY { get; set; }
        public Keys ZoomRight { get; set; }
        public Keys ZoomLeft { get; set; }
        public Keys ZoomUp { get; set; }
        public Keys ZoomDown { get; set; }
        public System.Drawing.Drawing2D.SmoothingMode SmoothingMode { get; set; }

        /// <summary>
        /// Handlers can attach to these events, but this stub never raises them; the Syncfusion
        /// control raises them when the mouse hovers over, presses on or moves across a chart
        /// region.
        /// </summary>
        public event ChartRegionMouseEventHandler ChartRegionMouseHover;
        public event ChartRegionMouseEventHandler ChartRegionMouseDown;
        public event ChartRegionMouseEventHandler ChartRegionMouseMove;

        public ChartScrollBar GetVScrollBar(ChartAxis axis)
        {
            return axis.ScrollBar;
        }

        public ChartScrollBar GetHScrollBar(ChartAxis axis)
        {
            return axis.ScrollBar;
        }

        /// <summary>
        /// Prints the chart as drawn by Draw.
        /// </summary>
        public PrintDocument PrintDocument
        {
            get
            {
                PrintDocument document = new PrintDocument();
                document.PrintPage += (sender, e) =>
                {
                    using (Bitmap bmp = new Bitmap(Width, Height))
                    {
                        Draw(bmp);
                        e.Graphics.DrawImage(bmp, e.MarginBounds.Location);
                    }
                };
                return document;
            }
        }

        /// <summary>
        /// Saves the chart picture; the format follows the extension (PNG where GDI+ has no
        /// encoder for it).
        /// </summary>
        public void SaveImage(string path)
        {
            ImageFormat format;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".bmp": format = ImageFormat.Bmp; break;
                case ".jpg": format = ImageFormat.Jpeg; break;
                case ".gif": format = ImageFormat.Gif; break;
                case ".tif": format = ImageFormat.Tiff; break;
                default: format = ImageFormat.Png; break;
            }
            using (Bitmap bmp = new Bitmap(Width, Height))
            {
                Draw(bmp);
                bmp.Save(path, format);
            }
        }

        /// <summary>
        /// Draws the title and one polyline per series over the axes' ranges.
        /// </summary>
        public void Draw(Image image)
        {
            Color[] palette = { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Brown };
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(BackColor);
                Rectangle plot = new Rectangle(40, 30, Math.Max(1, image.Width - 60), Math.Max(1, image.Height - 60));
                g.DrawRectangle(Pens.Black, plot);
                if (!string.IsNullOrEmpty(Text))
                    g.DrawString(Text, SystemFonts.DefaultFont, Brushes.Black, 40, 8);
                MinMaxInfo x = PrimaryXAxis.Range, y = PrimaryYAxis.Range;
                double xspan = x.Max > x.Min ? x.Max - x.Min : 1, yspan = y.Max > y.Min ? y.Max - y.Min : 1;
                // Each series is drawn as a polyline of its first Y value whatever its Type, and a
                // series with fewer than two points is skipped. The legend, custom points, axis
                // labels and styles are not drawn. The Syncfusion control instead draws columns,
                // pies, Gantt bars and the other series types by their type.
                for (int s = 0; s < Series.Count; s++)
                {
                    ChartPointIndexer points = Series[s].Points;
                    if (points.Count < 2)
                        continue;
                    PointF[] line = new PointF[points.Count];
                    for (int i = 0; i < line.Length; i++)
                    {
                        ChartPoint p = points[i];
                        double py = p.YValues.Length > 0 ? p.YValues[0] : 0;
                        line[i] = new PointF(plot.Left + (float)((p.X - x.Min) / xspan * plot.Width),
                            plot.Bottom - (float)((py - y.Min) / yspan * plot.Height));
                    }
                    using (Pen pen = new Pen(palette[s % palette.Length]))
                        g.DrawLines(pen, line);
                }
            }
        }
    }
}
