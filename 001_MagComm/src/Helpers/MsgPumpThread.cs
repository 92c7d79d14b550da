using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Helpers
{
    /// <summary>
    /// A thread that contains a Windows message loop (WindowsFormsSynchronizationContext) to allow
    /// for safe control of properties while still allowing for asynchronous control of the thread
    /// </summary>
    public class MsgPumpThread
    {
        private interface IPerform
        { void Perform(); }

        private interface IReqSuccess
        { void OnSuccess(); }

        private interface IReqExcep
        { void OnException(Exception ex); }

        private Ctx m_ctx;
        protected volatile SynchronizationContext m_sync;

        /// <summary>
        /// Blocks until the worker thread has created its synchronization context, so m_sync is
        /// never null when Post or Send is called.
        /// </summary>
        public MsgPumpThread()
        {
            // Under Mono every WindowsFormsSynchronizationContext posts to the thread that made the
            // first one, and a second message loop takes the X events that a scrolling control of
            // the first waits for, freezing it: a thread that has a loop already does the work.
            if (Type.GetType("Mono.Runtime") != null && SynchronizationContext.Current is WindowsFormsSynchronizationContext sync)
            {
                m_sync = sync;
                return;
            }

            //Start the thread and wait for its context to be created
            var mre = new ManualResetEventSlim();
            // A background thread, so a loop that was not told to exit never keeps the process alive.
            var thread = new Thread(Worker) { IsBackground = true };
            thread.Start(mre);
            mre.Wait();
        }

        /// <summary>
        /// Posts an operation to the thread's message pump queue
        /// </summary>
        /// <typeparam name="T">Type of return value, if any</typeparam>
        /// <param name="action">Operation object</param>
        /// <returns>Task to await operation completion</returns>
        public Task<T> PostActionAsync<T>(IPerformFunc<T> action)
        {
            var ap = new AsyncPoster<T>(action);
            m_sync.Post(DoPerform, ap);
            return ap.m_tcs.Task;
        }

        /// <summary>
        /// Posts an operation to the thread's message pump queue with fire-and-forget approach
        /// </summary>
        /// <param name="action">Operation object</param>
        public void PostAction(IPerformAction action)
        {
            m_sync.Post(DoPerform, new Poster(action));
        }

        /// <summary>
        /// Sends a message to the thread's message queue to be processed immediately after
        /// the currently active task completes. 
        /// WARNING! This method will block the thread it is called from until the method
        ///          returns.
        /// </summary>
        /// <typeparam name="T">The type of data to be returned from the function in
        ///                     action parameter.</typeparam>
        /// <param name="action">A delegate for the method to be executed by the message
        ///                     pump</param>
        /// <returns>The return value of the function in action parameter</returns>
        public T SendAction<T>(IPerformFunc<T> action)
        {
            var sender = new Sender<T>(action);
            m_sync.Send(DoPerform, sender);
            // An exception thrown on the pump thread is captured and rethrown here on the calling
            // thread; this rethrow resets its stack trace.
            sender.Throw();
            return sender.Result;
        }

        /// <summary>
        /// Kills the message pump loop
        /// </summary>
        public void ExitMsgLoop()
        {
            m_ctx?.ExitThread();
        }

        private void Worker(object e)
        {
            // Creating the context on this thread binds it to this thread's message loop.
            m_sync = new WindowsFormsSynchronizationContext(); // Force context update here
            SynchronizationContext.SetSynchronizationContext(m_sync); // Installs the context
            m_ctx = new Ctx(); // Creates the context required by message loop
            ((ManualResetEventSlim)e).Set();
            Application.Run(m_ctx);
        }

        /// <summary>
        /// Successful results are delivered by the Perform implementations themselves. Failures are
        /// forwarded only to types that implement IReqExcep, so a Poster action that throws is
        /// swallowed.
        /// </summary>
        private static void DoPerform(object perf)
        {
            try
            {
                ((IPerform)perf).Perform();
                (perf as IReqSuccess)?.OnSuccess();
            }
            catch (Exception e)
            {
                (perf as IReqExcep)?.OnException(e);
            }
        }

        private class Sender<T> : IPerform, IReqExcep
        {
            private IPerformFunc<T> m_action;
            private Exception m_ex;
            private T m_ret;

            public Sender(IPerformFunc<T> action)
            { m_action = action; }

            public void Perform()
            { m_ret = m_action.Perform(); }

            public void OnException(Exception ex)
            { m_ex = ex; }

            public void Throw()
            { if (m_ex != null) { throw m_ex; } }

            public T Result { get { return m_ret; } }
        }

        private class AsyncPoster<T> : IPerform, IReqExcep
        {
            private IPerformFunc<T> m_func;
            public TaskCompletionSource<T> m_tcs;

            public AsyncPoster(IPerformFunc<T> func)
            {
                m_func = func;
                m_tcs = new TaskCompletionSource<T>();
            }

            public void OnException(Exception ex)
            { m_tcs.SetException(ex); }

            public void Perform()
            { m_tcs.SetResult(m_func.Perform()); }
        }

        private class Poster : IPerform
        {
            private IPerformAction m_action;

            public Poster(IPerformAction action)
            { m_action = action; }

            public void Perform()
            { m_action.Perform(); }
        }

        /// <summary>
        /// Ignores exit requests, such as those raised when a form closes, until ExitThread is
        /// called explicitly. The pump therefore lives until shutdown.
        /// </summary>
        private class Ctx : ApplicationContext
        {
            volatile private bool m_allowExit;

            protected override void ExitThreadCore()
            {
                if (m_allowExit) { base.ExitThreadCore(); }
            }

            public new void ExitThread()
            {
                m_allowExit = true;
                base.ExitThread();
            }
        }
    }
}
