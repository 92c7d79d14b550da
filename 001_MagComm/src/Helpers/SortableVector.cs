using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Helpers
{
    /// <summary>
    /// Implements a standard property extractor based on the property name
    /// </summary>
    /// <typeparam name="T">Type of the sortable list</typeparam>
    /// <typeparam name="Y">Type of the sorting key</typeparam>
    public class StdExtractor<T, Y> : IExtract<T, Y>
    {
        private PropertyInfo m_prop;

        public StdExtractor(string propName)
        {
            m_prop = typeof(T).GetProperty(propName);

            // Fails at construction rather than on the first extract when the property does not
            // exist on T.
            if (m_prop == null) { throw new ArgumentException("Invalid property name", "propName"); }
        }

        public Y Extract(T val)
        { return (Y)m_prop.GetValue(val); }
    }

    /// <summary>
    /// Class for sorting a list at insert by some value
    /// </summary>
    /// <typeparam name="T">Type of object to be stored in the vector</typeparam>
    /// <typeparam name="Y">Type of the sorting key</typeparam>
    public class SortableVector<T, Y> : List<T>
    {
        private IComparer<Y> m_cmp;
        private IExtract<T, Y> m_extr;
        private CollisionAction m_ca;

        public SortableVector(IExtract<T, Y> extr, CollisionAction ca = CollisionAction.Exception) : this(extr, Comparer<Y>.Default, ca) {}

        public SortableVector(IExtract<T, Y> extr, IComparer<Y> cmp, CollisionAction ca = CollisionAction.Exception)
        {
            m_cmp = cmp;
            m_extr = extr;
            m_ca = ca;
        }

        /// <summary>
        /// Performs a binary search of the vector
        /// </summary>
        /// <param name="key"></param> Key to search by
        /// <returns>The index if found. If not found, it returns the complement of the
        ///          index where the value would be found.
        /// </returns>
        public int BinarySearch(Y key)
        {
            var lb = 0;
            var ub = Count - 1;

            while (lb <= ub)
            {
                // The shift halves the sum. Indices are bounded by Count, so the sum stays within
                // int range for practical list sizes.
                var avg = (lb + ub) >> 1;
                var item = this[avg];
                var comp = m_cmp.Compare(key, m_extr.Extract(item));
                if (comp > 0)
                { lb = avg + 1; } 
                else if (comp < 0)
                { ub = avg - 1; }
                else
                {
                    // With duplicate keys, this returns any matching index, not necessarily the
                    // first.
                    return avg;
                }
            }

            return ~lb;
        }

        /// <summary>
        /// Inserts the item at its sorted location
        /// </summary>
        /// <param name="val">Item to insert</param>
        public void Insert(T val)
        {
            var key = m_extr.Extract(val);
            var i = BinarySearch(key);
            if (i >= 0 && m_ca != CollisionAction.Duplicate)
            {
                switch (m_ca)
                {
                    default:
                        return;
                    case CollisionAction.ReplaceOld:
                        this[i] = val;
                        return;
                    case CollisionAction.Exception:
                        throw new InvalidOperationException(
                            string.Format("An item with the key of {0} already exists in the vector. Duplicate entries are not allowed.", key));
                    case CollisionAction.DiscardNew:
                        return;
                }
            }
            else
            {
                base.Insert(i >= 0 ? i : ~i, val);
            }
        }

        /// <summary>
        /// Inserts a collection of items at their sorted locations
        /// </summary>
        /// <param name="vals">Collection of items to insert</param>
        public void InsertRange(IEnumerable<T> vals)
        {
            foreach (var it in vals)
            { Insert(it); }
        }

        #region Override Hiding
            /// <summary>
            /// Hidden so items cannot be appended out of order; a call through a List&lt;T&gt;
            /// reference still bypasses this.
            /// </summary>
            public new void Add(T val) { throw new NotSupportedException(); }

            public new void AddRange(IEnumerable<T> vals)
            { throw new NotSupportedException(); }

        #endregion
    }
}
