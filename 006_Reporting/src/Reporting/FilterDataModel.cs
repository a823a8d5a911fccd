/*
 * Presents a ChartDataBindModel to the chart as its own series model, copying each point into
 * local lists. When the filter size is above 1, the first Y value is replaced by a moving average
 * of the last filter-size values. It listens to the source's Changed event so new points are
 * copied and a reset clears both the lists and the averaging state, and it raises its own Changed
 * event for every point added or reset. TopCount limits what the chart sees to the most recent
 * points.
 */
using System;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections;
using System.ComponentModel;

using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Chart;

namespace Reporting
{
    [ComVisible(false)]
    public class FilterDataModel : IChartSeriesModel
    {
        #region Variables
        /// <summary>
        /// One boxed double per point; ydata holds the matching double[] arrays at the same
        /// indexes.
        /// </summary>
        ArrayList xdata = new ArrayList();
        ArrayList ydata = new ArrayList();
        ChartDataBindModel Model;
        int topCount = 0;
        int FilterSize = 1;
        /// <summary>
        /// Ring buffer of the last FilterSize inputs; SamplesSum is their running total,
        /// SamplesCount how many slots are filled and SamplesIndex the slot written next.
        /// </summary>
        double[] FilterSamples;
        int SamplesCount;
        int SamplesIndex;
        double SamplesSum;
        #endregion Variables

        #region Constructor
        /// <summary>
        /// Create a FilterDataModel from the ChartDataBindmodel provided.
        /// </summary>
        /// <param name="datamodel"></param>
        public FilterDataModel(ChartDataBindModel datamodel, int filter_samples)
		{
			Model = datamodel;
			// Subscribed before the existing points are copied, so later additions to the source
			// are copied too.
			Model.Changed += new ListChangedEventHandler(Model_Changed);
            SetFilterSize(filter_samples);
            for (int i = 0; i < Model.Count; i++)
            {
                AddXY(Model.GetX(i), Model.GetY(i));
            }
		}

        /// <summary>
        /// Keep data in sync...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Model_Changed(object sender, ListChangedEventArgs e)
		{
			// Only additions inside the source's range and resets are handled; other change kinds
			// leave the copy as it is.
			if(e.ListChangedType == ListChangedType.ItemAdded && e.NewIndex >= 0 && e.NewIndex < Model.Count)
			{
				this.AddXY(Model.GetX(e.NewIndex), Model.GetY(e.NewIndex));
			}
			if(e.ListChangedType == ListChangedType.Reset)
			{
				xdata.Clear();
				ydata.Clear();
                SamplesCount = 0;
                SamplesIndex = 0;
                // The average restarts so points after a reset are not mixed with earlier ones.
                SamplesSum = 0;
				RaiseListClearead();
			}
		}

        public void SetFilterSize( int filter )
        {
            // The same size keeps the buffer; a new size restarts averaging from empty, while
            // points already stored keep their values.
            if (filter == FilterSize)
            {
                return;
            }
            FilterSize = filter;
            FilterSamples = new double[FilterSize];
            SamplesCount = 0;
            SamplesIndex = 0;
            SamplesSum = 0;

        }

        public int GetFilterSize()
        {
            return FilterSize;
        }

        #endregion Constructor

        #region Public Members
        /// <summary>
        /// Some specific information retrieval Implementations.
        /// </summary>
        public int Count
        {
            get
            {
                try
                {
                    int rows = 0;
                    // Count covers every point when TopCount is 0 or less, otherwise at most
                    // TopCount.
                    if (topCount > 0)
                    {
                        rows = Math.Min(topCount, xdata.Count);
                    }
                    else
                    {
                        rows = xdata.Count;
                    }
                    return rows;
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }
                return 0;
            }
        }
        public int TopCount
        {
            get
            {
                return topCount;
            }
            set
            {
                topCount = value;
            }
        }
        public double[] GetY(int index)
        {
            int index2 = 0;
            try
            {
                if (topCount == 0)
                {
                    index2 = index;
                }
                else
                {
                    // Maps the index onto the tail. With 10 points and TopCount 4, index 0 reads
                    // point 6 and index 3 reads point 9. Reads that fail are logged and give a
                    // zero point.
                    index2 = Math.Max(0, xdata.Count - topCount) + index;
                }
                return (double[])ydata[index2];

            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message + " " + index2.ToString() + " " + xdata.Count.ToString());
            }
            return new double[1];
        }
        public double GetX(int index)
        {
            int index2 = 0;
            try
            {
                if (topCount == 0)
                {
                    index2 = index;
                }
                else
                {
                    index2 = Math.Max(0, xdata.Count - topCount) + index;
                }
                // Uses the same tail mapping as GetY; a failing read is logged and gives 0.0.
                return (double)xdata[index2];
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message + " " + index2.ToString() + " " + xdata.Count.ToString());
            }
            return 0.0;
        }




        #endregion Public Members

        #region Event
        /// <summary>
        /// event for when the list has changed..
        /// </summary>
        public event ListChangedEventHandler Changed;
        #endregion Event

        #region Raising the events
        public void RaiseListClearead()
        {
            if (Changed != null)
            {
                Changed(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }
        public void RaiseListAdded()
        {
            if (Changed != null)
            {
                // Reports the index of the newest point, or 0 when the list is empty.
                Changed(this, new ListChangedEventArgs(ListChangedType.ItemAdded, Math.Max(0, xdata.Count - 1)));
            }
        }

        #endregion Raising the events

        #region Public Members


        public void AddXY(double xval, double[] yvalues)
        {

            xdata.Add( xval );
            // A size of 1 stores the Y values unfiltered.
            if (FilterSize == 1)
            {
                ydata.Add( yvalues );
            }
            else
            {
                // Only the first Y value is filtered, in place in the caller's array, which is
                // then stored by reference.
                double value = yvalues[0];
                if (SamplesCount < FilterSize)
                {
                    SamplesCount++;
                }
                else
                {
                    SamplesSum -= FilterSamples[SamplesIndex];
                }
                SamplesSum += value;
                FilterSamples[SamplesIndex] = value;
                SamplesIndex++;
                if (SamplesIndex >= FilterSize) SamplesIndex = 0;
                // With size 3 and inputs 3, 6, 9, 12 the stored values are 3, 4.5, 6 and 9: the
                // divisor grows to 3, then the oldest input leaves the sum.
                yvalues[0] = (SamplesSum / ((double)SamplesCount));
                ydata.Add(yvalues);
            }
            RaiseListAdded();

        }

        #endregion Public Members

        #region Virtual Implementations
        public bool GetEmpty(int index)
        {
            // No point is ever reported empty.
            return false;
        }
        #endregion Virtual Implementations
    }
}
