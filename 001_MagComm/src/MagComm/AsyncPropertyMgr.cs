using System;
using System.Threading;
using System.Threading.Tasks;

using Helpers;

namespace MagComm
{
    /// <summary>
    /// Class for retrieving string properties from the monitored ports
    /// </summary>
    internal class AsyncPropertyMgr
    {
        public interface IConvertTo<T>
        { T Convert(string val); }

        private const int DEFAULT_TIMEOUT = 3000; //mSec.

        private volatile SortableVector<BaseProp, string> m_props;
        private object m_lock = new object();

        public AsyncPropertyMgr()
        { m_props = new SortableVector<BaseProp, string>(new StdExtractor<BaseProp, string>("Name"), CollisionAction.Duplicate); }

        /// <summary>
        /// Get a string value from the specified property name
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="timeout">Time in milliseconds to wait for a response</param>
        /// <param name="converter">An implementation of IConvertTo</param>
        /// <returns>A Task with the specified Task Completion Source. Use Task.Wait()
        ///          or await to receive the property value
        /// </returns>
        public Task<T> GetPropAsync<T>(string name, int timeout = DEFAULT_TIMEOUT, IConvertTo<T> converter = null)
        {
            var prop = new Prop<T>(name, converter);

            var cts = new CancellationTokenSource(timeout);
            // On timeout, the request is removed by reference identity, not by name, so other
            // pending requests with the same name are kept.
            prop.TokenReg = cts.Token.Register(() =>
            {
                lock (m_lock)
                {
                    //Find the index for the item
                    var n = m_props.Count;
                    for (int i = 0; i < n; i++)
                    {
                        if (prop == m_props[i])
                        {
                            m_props.RemoveAt(i);
                            break;
                        }
                    }
                }

                prop.CompSrc.TrySetException(
                    new TimeoutException(string.Format("{0} property timed out", prop.Name)));
            });

            // The request is registered after the timeout callback, so a very short timeout can
            // fire before insertion and leave a stale entry.
            lock (m_lock)
            { m_props.Insert(prop); }

            return prop.CompSrc.Task;
        }

        /// <summary>
        /// Used to set the value for a property
        /// </summary>
        /// <param name="name">Name of the property to set</param>
        /// <param name="val">Value for the property</param>
        /// <returns></returns>
        public bool SetAsyncProp(string name, string val)
        {
            BaseProp item = null;
            lock (m_lock)
            {
                // Answers the request that BinarySearch happens to find; among duplicates this is
                // any match, not strictly the oldest.
                var i = m_props.BinarySearch(name);
                if (i >= 0)
                {
                    item = m_props[i];
                    m_props.RemoveAt(i); //First in first out
                }
            }

            if (item == null)
            { return false; }

            // Disposing the registration keeps the timeout from also completing the task once a
            // value has arrived.
            item.TokenReg.Dispose();
            item.SetProp(val);
            return true;

        }

        /// <summary>
        /// Gets the name of the first item in the collection
        /// </summary>
        /// <returns>Name of the item on the top of the collection</returns>
        public string GetFirstName()
        {
            lock (m_lock)
            { return m_props.Count == 0 ? null : m_props[0].Name; }
        }

            //Internal Nested Classes ------------------------------------------

        /// <summary>
        /// Internal class for holding a property awaiting
        /// </summary>
        private abstract class BaseProp
        {
            public CancellationTokenRegistration TokenReg;

            public BaseProp(string name)
            { Name = name; }

            public string Name { get; }
            public abstract void SetProp(string val);
        }

        private class Prop<T> : BaseProp
        {
            public readonly TaskCompletionSource<T> CompSrc;
            public readonly IConvertTo<T> Converter;

            public Prop(string name, IConvertTo<T> converter) : base(name)
            {
                CompSrc = new TaskCompletionSource<T>();
                Converter = converter;
            }

            public override void SetProp(string val)
            {
                // Without a converter, the string is converted with Convert.ChangeType using the
                // current culture.
                var rv = Converter == null ? (T)System.Convert.ChangeType(val, typeof(T)) : Converter.Convert(val);
                CompSrc.TrySetResult(rv);
            }
        }
    }
}
