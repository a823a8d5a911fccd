// Plain stand-in for the Syncfusion chart's series, their data models, styles and custom points.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Syncfusion.Windows.Forms.Chart
{
    public interface IChartSeriesModel
    {
        int Count { get; }
        double GetX(int index);
        double[] GetY(int index);
        bool GetEmpty(int index);
        event ListChangedEventHandler Changed;
    }

    /// <summary>
    /// Reads the points of a series from a table of a DataSet: X from column XName, one Y per
    /// column of YNames. Dates become OLE automation dates; a non-numeric X is the row index.
    /// Changes of the table are passed on through Changed.
    /// </summary>
    public class ChartDataBindModel : IChartSeriesModel
    {
        DataView View;

        public ChartDataBindModel(object dataSource, string dataMember)
        {
            DataTable table = dataSource as DataTable;
            if (table == null)
                table = ((DataSet)dataSource).Tables[dataMember];
            View = new DataView(table);
            View.ListChanged += (sender, e) => { if (Changed != null) Changed(this, e); };
            YNames = new string[0];
        }

        public string XName { get; set; }
        public string[] YNames { get; set; }
        public event ListChangedEventHandler Changed;

        public int Count
        {
            get { return View.Count; }
        }

        public double GetX(int index)
        {
            object value = XName == null ? null : View[index][XName];
            double x;
            return ToDouble(value, out x) ? x : index;
        }

        public double[] GetY(int index)
        {
            double[] y = new double[YNames.Length];
            for (int i = 0; i < y.Length; i++)
                ToDouble(View[index][YNames[i]], out y[i]);
            return y;
        }

        public bool GetEmpty(int index)
        {
            foreach (string name in YNames)
                if (View[index][name] == DBNull.Value)
                    return true;
            return false;
        }

        static bool ToDouble(object value, out double result)
        {
            result = 0;
            if (value is DateTime)
                result = ((DateTime)value).ToOADate();
            else if (value is IConvertible && !(value is string) && value != DBNull.Value)
                result = Convert.ToDouble(value);
            else
                return false;
            return true;
        }
    }

    public class ChartPoint
    {
        public ChartPoint(double x, double[] yValues)
        {
            X = x;
            YValues = yValues;
        }

        public double X { get; private set; }
        public double[] YValues { get; private set; }
    }

    /// <summary>
    /// The points of a series, read from its model at each access.
    /// </summary>
    public class ChartPointIndexer
    {
        readonly ChartSeries Series;

        internal ChartPointIndexer(ChartSeries series)
        {
            Series = series;
        }

        /// <summary>
        /// Points come only from SeriesModel in this stub, and Count is 0 while SeriesModel is
        /// null. There is no Add, unlike Syncfusion's point indexer, which also takes points added
        /// directly.
        /// </summary>
        public int Count
        {
            get { return Series.SeriesModel == null ? 0 : Series.SeriesModel.Count; }
        }

        public ChartPoint this[int index]
        {
            get { return new ChartPoint(Series.SeriesModel.GetX(index), Series.SeriesModel.GetY(index)); }
        }
    }

    /// <summary>
    /// The series and per-point styles are only stored in this stub; Draw uses none of them, while
    /// the Syncfusion control renders points with their interior, border, font and text.
    /// </summary>
    public class ChartStyleInfo
    {
        public ChartStyleInfo()
        {
            Border = new ChartLineInfo();
            Font = new ChartFontInfo();
            PointWidth = 1.0f;
        }

        public bool DisplayShadow { get; set; }
        public bool DisplayText { get; set; }
        public string Text { get; set; }
        public float PointWidth { get; set; }
        public Syncfusion.Drawing.BrushInfo Interior { get; set; }
        public ChartLineInfo Border { get; private set; }
        public ChartFontInfo Font { get; private set; }
    }

    /// <summary>
    /// Per-point styles, created on first use.
    /// </summary>
    public class ChartStyleInfoIndexer
    {
        readonly Dictionary<int, ChartStyleInfo> Styles = new Dictionary<int, ChartStyleInfo>();

        public ChartStyleInfo this[int index]
        {
            get
            {
                ChartStyleInfo style;
                if (!Styles.TryGetValue(index, out style))
                    Styles[index] = style = new ChartStyleInfo();
                return style;
            }
        }
    }

    public class ChartPieConfigItem
    {
        public ChartPieType PieType { get; set; }
        public ChartPieFillMode FillMode { get; set; }
        public bool HeightByAreaDepth { get; set; }
        public float HeightCoeficient { get; set; }
    }

    public class ChartConfigItemCollection
    {
        public ChartConfigItemCollection()
        {
            PieItem = new ChartPieConfigItem();
        }

        public ChartPieConfigItem PieItem { get; private set; }
    }

    public class ChartSeries
    {
        public ChartSeries()
        {
            Points = new ChartPointIndexer(this);
            Style = new ChartStyleInfo();
            Styles = new ChartStyleInfoIndexer();
            ConfigItems = new ChartConfigItemCollection();
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public string LegendName { get; set; }
        public ChartSeriesType Type { get; set; }
        public IChartSeriesModel SeriesModel { get; set; }
        public ChartPointIndexer Points { get; private set; }
        public ChartStyleInfo Style { get; private set; }
        public ChartStyleInfoIndexer Styles { get; private set; }
        public ChartConfigItemCollection ConfigItems { get; private set; }
        public bool OptimizePiePointPositions { get; set; }
        public bool ShowTicks { get; set; }
    }

    public class ChartCustomPoint
    {
        public ChartCustomPoint()
        {
            Font = new ChartFontInfo();
        }

        public double XValue { get; set; }
        public double YValue { get; set; }
        public ChartCustomPointType CustomType { get; set; }
        public string Text { get; set; }
        public ChartTextOrientation Alignment { get; set; }
        public float Offset { get; set; }
        public System.Drawing.Color Color { get; set; }
        public ChartFontInfo Font { get; private set; }
    }
}
