/*
 * Checks three helpers. MsgPumpThread runs work objects on its own message loop and returns
 * results and exceptions to the caller. LoggingThread writes timestamped lines to a log file.
 * RunningAverageFilter accepts a value only when it lies near the average of its recent window.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Helpers;
using MagComm;
using Xunit;

namespace Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// One delegate serves both work interfaces; the explicit IPerformAction member runs it and
        /// drops the result.
        /// </summary>
        private class Work : IPerformFunc<int>, IPerformAction
        {
            private readonly Func<int> m_func;

            public Work(Func<int> func) { m_func = func; }

            public int Perform() => m_func();

            void IPerformAction.Perform() => m_func();
        }

        [Fact]
        public async Task MsgPumpThreadRunsWorkAndHandsExceptionsToTheCaller()
        {
            // The pump is created on the UI thread through Ui.Run.
            var pump = await Ui.Run(() => new MsgPumpThread());
            var posted = new ManualResetEventSlim();
            // PostAction does not wait, so the event is what shows the work ran.
            pump.PostAction(new Work(() => { posted.Set(); return 0; }));
            Assert.True(posted.Wait(10000));
            // PostActionAsync hands the result back through a task; SendAction waits and returns
            // it.
            Assert.Equal(7, await pump.PostActionAsync(new Work(() => 7)).Within());
            Assert.Equal(8, pump.SendAction(new Work(() => 8)));

            var bad = new Work(() => throw new IOException("bad"));
            // An exception thrown by the work reaches the caller: SendAction throws it, and
            // PostActionAsync's task faults with it.
            Assert.Equal("bad", Assert.Throws<IOException>(() => pump.SendAction(bad)).Message);
            await Assert.ThrowsAsync<IOException>(() => pump.PostActionAsync(bad).Within());
            pump.ExitMsgLoop();
        }

        [Fact]
        public async Task LoggingThreadWritesTimestampedLines()
        {
            var path = Path.GetTempFileName();
            await Ui.Run(() => LoggingThread.Initialize(path));
            // A second Initialize while the first log is open throws InvalidOperationException.
            Assert.IsType<InvalidOperationException>(Record.Exception(() => { LoggingThread.Initialize(path); }));
            LoggingThread.LogLine("started");
            LoggingThread.LogLine(new IOException("disk full"));
            LoggingThread.Dispose();

            // The file is read only after Dispose. It holds one line per LogLine in the form
            // "<time> - message", with an exception written as "(Type) message".
            var lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" - started", lines[0]);
            Assert.EndsWith(" - (IOException) disk full", lines[1]);
            Assert.True(DateTime.TryParse(lines[0].Substring(0, lines[0].IndexOf(" - ")), out _));

            // A log file that cannot be opened still lets the thread shut down.
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Ui.Run(() => LoggingThread.Initialize("/no/such/dir/log.txt")));
            // After the failed Initialize, LogLine and Dispose still return without throwing.
            LoggingThread.LogLine("lost");
            LoggingThread.Dispose();
        }

        [Fact]
        public void RunningAverageFilterRejectsOutliersOnceItsWindowIsFull()
        {
            var filter = new RunningAverageFilter(10, 0.1);
            // The first ten values only fill the window and are not accepted.
            Assert.All(Enumerable.Range(0, 10), i => Assert.False(filter.FilterData(100)));
            // 101 lies within 10% of the average of 100 and passes; 150 lies 50% away and is
            // rejected.
            Assert.True(filter.FilterData(101));
            Assert.False(filter.FilterData(150));
            Assert.True(filter.FilterData(99));

            // A window whose values all lie outside the margin of their average passes nothing.
            filter = new RunningAverageFilter(2, 0.1);
            Assert.All(new[] { 0.0, 100, 300 }, v => Assert.False(filter.FilterData(v)));
            // After 0, 100 and 300 are rejected, the fourth value, 300, is accepted.
            Assert.True(filter.FilterData(300));
        }
    }
}
