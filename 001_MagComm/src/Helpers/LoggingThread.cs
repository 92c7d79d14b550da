/*
 * Writes text lines and exception summaries to a log file as timestamped entries. Every use of the
 * shared static writer runs on one message-pump thread, in the order the actions were posted.
 * Initialize creates the thread and posts the file open, returning a task that completes or faults
 * with that open. WriteEntry and LogLine post entries without waiting, so they queue behind the
 * open. Dispose detaches the thread, blocks until the writer is closed, then ends the loop.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Helpers
{
    /// <summary>
    /// Base class for a timestamped entry in the text log
    /// </summary>
    public abstract class BaseStampedEntry : ILogEntry
    {
        /// <summary>
        /// Set when the entry object is created, so the stamp records when it was logged, not when
        /// the pump thread wrote it.
        /// </summary>
        private DateTime m_ts = DateTime.Now;

        public DateTime Timestamp { get { return m_ts; } }
        public bool IncludeTS { get; set; } = true;
        public bool NewLine { get; set; } = true;
        public abstract string Entry { get; }
    }

    /// <summary>
    /// Class for a piece of text to be entered in the text log
    /// </summary>
    public class LogTextLine : BaseStampedEntry
    {
        private string m_text;

        public LogTextLine(string text)
        { m_text = text; }

        public override string Entry { get { return m_text; } }
    }

    /// <summary>
    /// Class for an exception to be written to the text log
    /// </summary>
    public class LogException : BaseStampedEntry
    {
        private Exception m_ex;

        public LogException(Exception ex)
        { m_ex = ex; }

        /// <summary>
        /// For example, an InvalidOperationException with message "busy" gives
        /// "(InvalidOperationException) busy".
        /// </summary>
        public override string Entry { get { return string.Format("({0}) {1}", m_ex.GetType().Name, m_ex.Message); } }
    }

    /// <summary>
    /// Wrapper to make thread management for logging easier
    /// </summary>
    public static class LoggingThread
    {
        private static volatile MsgPumpThread m_thread;
        private static TextWriter m_tw;

        public static Task Initialize(string logPath)
        {
            // Dispose resets m_thread to null, so a later Initialize is allowed; only a second
            // call while a thread exists throws.
            if (m_thread != null)
            { throw new InvalidOperationException("LoggingThread can only be initialized once"); }

            m_thread = new MsgPumpThread();
            return m_thread.PostActionAsync(new OpenFileAction(logPath));
        }

        public static void WriteEntry(ILogEntry entry)
        {
            // An entry written before Initialize or after Dispose finds m_thread null and is
            // dropped without error.
            m_thread?.PostAction(new AppendEntry(entry));
        }

        public static void Dispose()
        {
            // The exchange hands the thread to only one caller, so concurrent Dispose calls close
            // the writer once.
            var thread = System.Threading.Interlocked.Exchange(ref m_thread, null);
            if (thread != null)
            {
                // Sent, not posted, so the close finishes on the pump thread before the loop is
                // told to exit.
                thread.SendAction(new Shutdown());
                thread.ExitMsgLoop();
            }
        }

        public static void LogLine(string text)
        { WriteEntry(new LogTextLine(text)); }

        public static void LogLine(Exception ex)
        { WriteEntry(new LogException(ex)); }

        private class OpenFileAction : IPerformFunc<bool>
        {
            private string m_path;

            public OpenFileAction(string path)
            { m_path = path; }

            public bool Perform()
            {
                // The StreamWriter(path) constructor overwrites an existing file; an exception
                // here faults the task returned by Initialize.
                m_tw = new StreamWriter(m_path);
                return true;
            }
        }

        private class AppendEntry : IPerformAction
        {
            private ILogEntry m_entry;

            public AppendEntry(ILogEntry entry)
            { m_entry = entry; }

            public void Perform()
            {
                if (m_entry.IncludeTS)
                {
                    m_tw.Write(m_entry.Timestamp.ToString("o"));
                    m_tw.Write(" - ");
                }

                m_tw.Write(m_entry.Entry);

                if (m_entry.NewLine)
                { m_tw.WriteLine(); }
            }
        }

        private class Shutdown : IPerformFunc<bool>
        {
            public bool Perform()
            {
                // The writer is still null here if the open never ran or failed.
                m_tw?.Close();
                m_tw?.Dispose();
                m_tw = null;
                return true;
            }
        }
    }
}
