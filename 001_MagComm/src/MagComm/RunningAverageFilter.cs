using System;
using System.Collections.Generic;
using System.Linq;

namespace MagComm
{
    /// <summary>
    /// Implements a data filter that removes values that are outside a defined
    /// margin of the average of the last N data points
    /// </summary>
    public class RunningAverageFilter : IDataFilter
    {
        private int m_num;
        private double m_ub;
        private double m_lb;
        private double m_ave;

        private List<double> m_data;
        private List<double> m_temp;   //Stores the values for the average calc

        private object m_lock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numPoints">Number of data points to average over</param>
        /// <param name="margin">margins to allow as a fraction (pass 0.2 for
        ///                      a 20% fractional margin)
        /// </param>
        public RunningAverageFilter(int numPoints, double margin)
        {
            m_num = numPoints;
            Margin = margin;
            m_data = new List<double>(numPoints + 1);
            m_temp = new List<double>(numPoints + 1);
        }

        public int NumPoints
        {
            get { return m_num; }
            set
            {
                // Shrinking drops the oldest samples so the window matches the new size
                // immediately.
                if (value < m_num)
                {
                    var start = m_num - value;
                    lock (m_lock)
                    {
                        for (int i = 0; i < start && m_data.Count > Math.Max(value, 0); i++) { m_data.RemoveAt(0); }
                    }
                }

                m_num = value;
            }
        }

        public double Margin { get; set; } //Some fractional percentage

        /// <summary>
        /// Filters out data that falls outside the specified margin from the 
        /// average of the last N data points
        /// </summary>
        /// <param name="data">Data to test</param>
        /// <returns>True if the data passes the filter, false otherwise</returns>
        public bool FilterData(double data)
        {
            lock (m_lock)
            {
                m_data.Add(data);
                // Nothing passes until the window holds more than m_num samples. For example, with
                // NumPoints 5, the first five values return false.
                if (m_data.Count > m_num)
                {
                    m_data.RemoveAt(0);
                    CalcAverage();
                    // The bounds come from a window that includes the new value itself.
                    return data >= m_lb && data <= m_ub;
                }

                return false;
            }
        }

        /// <summary>
        /// Calculates the average using a stepwise outlier removal approach.
        /// 1) Calculate average of remaining values
        /// 2) Recalculate boundaries on remaining data and remove values outside the margin
        /// 3) If any values were removed during Step 2 and some remain then go back to step 1,
        ///    otherwise break out and return
        /// </summary>
        private void CalcAverage()
        {
            m_temp.Clear();
            m_temp.AddRange(m_data);

            bool repeat = true;
            while (repeat && m_temp.Count > 0)
            {
                m_ave = m_temp.Average();
                // The margin is relative to the size of the average, so it holds for negative
                // fields too.
                var diff = Math.Abs(m_ave * Margin);
                var c = m_temp.Count;
                repeat = false;
                m_ub = m_ave + diff;
                m_lb = m_ave - diff;
                // Iterating backward keeps the remaining indices valid while items are removed.
                for (int i = c - 1; i >= 0; i--)
                {
                    if (m_temp[i] < m_lb || m_temp[i] > m_ub)
                    {
                        m_temp.RemoveAt(i);
                        repeat = true;
                    }
                }
            }
        }
    }
}
