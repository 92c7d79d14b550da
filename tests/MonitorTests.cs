/*
 * Tests MagComm's Monitor and its reader thread against a Device. A PortMonitorThread collects the
 * device's lines into its m_collection queue, and MsgProcThread hands them on to the Monitor.
 * Parsed readings are taken with GetReadings, raw lines come through RawDataReceived, and replies
 * answer the property requests. The tests connect, then check readings in nanotesla, the filter,
 * queries, commands and failures. Where the device cannot produce a case, a test fills the
 * reader's queue directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Helpers;
using MagComm;
using Xunit;
using Monitor = MagComm.Monitor;

namespace Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// Multiplying a raw device count by this gives nanotesla; the tests divide a level by it
        /// to find the raw count the device sends.
        /// </summary>
        private const double NANO_TESLA_MULT = 0.00016640756600940464;

        // A Monitor made on the UI thread, as a form makes it; returns once PortInitialized is raised.
        private static async Task<Monitor> Connect(Device dev)
        {
            // Subscribed before Initialize so the event cannot be missed; PortInitFailure faults
            // the task, failing the test with the port's message.
            var initialized = new TaskCompletionSource<bool>();
            var monitor = await Ui.Run(() => new Monitor(dev.Port));
            monitor.PortInitialized += () => initialized.TrySetResult(true);
            monitor.PortInitFailure += msg => initialized.TrySetException(new Exception(msg));
            await monitor.Initialize();
            await initialized.Task.Within();
            return monitor;
        }

        private static async Task<List<Reading>> Drain(Monitor monitor, Func<List<Reading>, bool> enough)
        {
            var all = new List<Reading>();
            var some = new List<Reading>();
            // GetReadings replaces the contents of some on each poll, so every batch is added to
            // all until enough holds.
            await Ui.Until(() =>
            {
                monitor.GetReadings(some);
                all.AddRange(some);
                return enough(all);
            });
            return all;
        }

        [Fact]
        public async Task ConnectRaisesPortInitializedAndAMissingPortFailsWithTheSystemMessage()
        {
            using (var dev = new Device())
            {
                (await Connect(dev)).Dispose();

                // Made on a thread with no synchronization context, as in a console program, the
                // reader raises its events on the thread pool. (A whole Monitor there would start a
                // second message loop, which under Mono stalls the tests' UI thread.)
                var initialized = new TaskCompletionSource<bool>();
                var reader = await Task.Run(() => new PortMonitorThread(dev.Port));
                reader.PortInitialized += () => initialized.TrySetResult(true);
                await reader.Initialize();
                Assert.True(await initialized.Task.Within());
                reader.Dispose();
            }

            var failure = new TaskCompletionSource<string>();
            // A port that does not exist ends in PortInitFailure, carrying the system's non-empty
            // message.
            var monitor = await Ui.Run(() => new Monitor("/dev/no-such-port"));
            monitor.PortInitFailure += msg => failure.TrySetResult(msg);
            await monitor.Initialize();
            Assert.False(string.IsNullOrEmpty(await failure.Task.Within()));
            // The reader still waits for the open; it must outlive the disposed port.
            monitor.Dispose();
            await Task.Delay(300);
        }

        [Fact]
        public async Task ReadingsComeInNanoTeslaWithCounterAndStrength()
        {
            using (var dev = new Device("--level 50000 --noise 0"))
            using (var monitor = await Connect(dev))
            {
                var raw = new ConcurrentQueue<string>();
                monitor.RawDataReceived += raw.Enqueue;
                // The raw line for a 50000 nT level starts with "!" and the rounded count,
                // followed by "@".
                await Ui.Until(() => raw.Any(line => line.StartsWith("!" + Math.Round(50000 / NANO_TESLA_MULT) + "@")));
                var readings = await Drain(monitor, r => r.Count >= 3);
                // Data is the rounded count converted back, so it can differ from 50000 by the
                // rounding, and is compared to six decimals.
                var expected = Math.Round(50000 / NANO_TESLA_MULT) * NANO_TESLA_MULT;
                Assert.All(readings, r => Assert.Equal(expected, r.Data, 6));
                Assert.All(readings, r => Assert.True(r.Valid && r.Strength.HasValue));
                // Parallel processing threads may queue lines out of order; the counters tell them apart.
                Assert.Equal(readings.Count, readings.Select(r => r.Counter).Distinct().Count());

                // A state reply that nobody asked for is an unexpected message.
                var unexpected = new TaskCompletionSource<string>();
                monitor.UnexpectedMsg += msg => unexpected.TrySetResult(msg);
                // The device answers "r" with its state; since no request is pending, the reply
                // comes out through UnexpectedMsg.
                monitor.IssueCmd("r");
                Assert.Equal("*LaserOff", await unexpected.Task.Within());

                // The processing threads take lines side by side.
                int inside = 0, most = 0;
                MessageHandler slow = line =>
                {
                    // inside counts the handlers running now and most the highest count seen; a
                    // value above one shows two threads ran the handler at once.
                    most = Math.Max(most, Interlocked.Increment(ref inside));
                    Thread.Sleep(300);
                    Interlocked.Decrement(ref inside);
                };
                monitor.RawDataReceived += slow;
                await Ui.Until(() => most > 1);
                monitor.RawDataReceived -= slow;

                // No lines are taken while ReceiveData is false. The two delays and reads empty
                // out readings already in flight before the check that none arrive.
                monitor.ReceiveData = false;
                await Task.Delay(400);
                monitor.GetReadings(readings);
                await Task.Delay(400);
                monitor.GetReadings(readings);
                Assert.Empty(readings);
                // Switching it back on resumes the readings.
                monitor.ReceiveData = true;
                await Drain(monitor, r => r.Count >= 1);
            }
        }

        [Fact]
        public async Task FilterMarksValuesValidOnceItsWindowFillsForANegativeFieldToo()
        {
            using (var dev = new Device("--level -20000"))
            using (var monitor = await Connect(dev))
            {
                // A window of three values, accepting those within 1% of the average.
                monitor.Filter = new RunningAverageFilter(3, 0.01);
                // The first three that pass the filter fill its window; the ones after them are valid.
                var readings = await Drain(monitor, r => r.Count(x => !x.Valid) == 3 && r.Skip(r.FindLastIndex(x => !x.Valid) + 1).Count() >= 3);
                Assert.Equal(3, readings.Count(r => !r.Valid));
                // The negative level passes the filter as well, with every reading staying below
                // zero.
                Assert.All(readings, r => Assert.True(r.Data < 0));
            }
        }

        [Fact]
        public async Task AStrengthAboveAByteIsLeftOutAndTheReadingKept()
        {
            var monitor = await Ui.Run(() => new Monitor("/dev/no-such-port"));
            // The reader is never initialized; lines are put straight into its queue, and a
            // MsgProcThread hands them to the monitor.
            var reader = new PortMonitorThread("/dev/no-such-port");
            new MsgProcThread(reader, monitor);
            // The line holds value 6010, strength 300 after "@" and counter 4 after "^"; 300 does
            // not fit in a byte.
            reader.m_collection.Add("!6010@300^4");
            var reading = (await Drain(monitor, r => r.Count >= 1)).Single();
            Assert.Equal((4, (byte?)null), (reading.Counter, reading.Strength));
            monitor.Dispose();
        }

        [Fact]
        public async Task DeviceValuesStateSwitchesAndCommands()
        {
            using (var dev = new Device("--sn 4711 --fw 2.5"))
            using (var monitor = await Connect(dev))
            {
                Assert.Equal("4711", await monitor.GetSerialNumberAsync());
                Assert.Equal("2.5", await monitor.GetFirmwareVersionAsync());
                // The decimation time starts at 100; CycleDecimationTimeAsync moves it to the next
                // rate and returns it, here 50.
                Assert.Equal("100", await monitor.GetDecimationTimeAsync());
                Assert.Equal("50", await monitor.CycleDecimationTimeAsync());
                Assert.Equal("50", await monitor.GetDecimationTimeAsync());

                Assert.False(await monitor.GetLineFilterStatus());
                // The setters return the state the device reports afterwards, so turning RF lock
                // off returns false.
                Assert.True(await monitor.SetLineFilterStatus(true));
                Assert.True(await monitor.GetLineFilterStatus());
                Assert.True(await monitor.SetRFLockStatus(true));
                Assert.True(await monitor.GetRFLockStatus());
                Assert.False(await monitor.SetRFLockStatus(false));

                Assert.Equal(State.LaserOff, await monitor.GetStateAsync());
                foreach (var cmd in new[] { Command.LaserOn, Command.Laser1LockOn, Command.Laser2LockOn, Command.CellHeaterOn })
                    await monitor.IssueCommandAsync(cmd);
                // State is a set of flags, and after these four commands three of them are set.
                Assert.Equal(State.LaserOn | State.LaserLocked | State.CellLocked, await monitor.GetStateAsync());
                // GetState is refused as a Command; the exception is thrown by the call itself,
                // before any task is returned, since the call is not awaited.
                Assert.IsType<ArgumentOutOfRangeException>(Record.Exception(() => { monitor.IssueCommandAsync((Command)PrivateCommands.GetState); }));

                // Two requests for one property pending at once are both answered.
                var both = await Task.WhenAll(monitor.GetSerialNumberAsync(), monitor.GetSerialNumberAsync());
                Assert.Equal(new[] { "4711", "4711" }, both);
            }
        }

        [Fact]
        public async Task GetAsyncValueRetriesAndThrowsWhenTheDeviceNeverAnswers()
        {
            using (var dev = new Device("--sn 77"))
            using (var monitor = await Connect(dev))
            {
                int fails = 0, calls = 0;
                string sn = null;
                // The first two calls fail with TimeoutException, each counted through the failure
                // callback, and the third returns the real serial number.
                await Helper.GetAsyncValue(() => ++calls < 3 ? Task.FromException<string>(new TimeoutException()) : monitor.GetSerialNumberAsync(),
                    v => sn = v, () => fails++);
                Assert.Equal(("77", 2), (sn, fails));

                monitor.ReceiveData = false;
                monitor.PropertyTimeout = 200;
                // With the device silent and a 200 ms timeout, this overload gives up and throws a
                // MsgBoxException whose message names the value.
                var ex = await Assert.ThrowsAsync<MsgBoxException>(() => Helper.GetAsyncValue(monitor.GetFirmwareVersionAsync, "firmware", 2));
                Assert.Contains("firmware", ex.Message);
            }
        }

        [Fact]
        public async Task AQueueThatOverflowsRaisesEveryDataOverflowHandler()
        {
            using (var dev = new Device())
            {
                var reader = await Ui.Run(() => new PortMonitorThread(dev.Port));
                var first = new TaskCompletionSource<bool>();
                var second = new TaskCompletionSource<bool>();
                reader.DataOverflow += () => first.TrySetResult(true);
                reader.DataOverflow += () => second.TrySetResult(true);
                // Nothing takes the lines, so the queue stays above its limit.
                for (int i = 0; i < 1000; i++)
                    reader.m_collection.Add("!1");
                // The lines are queued before Initialize, so the limit is already passed when the
                // reader starts; both handlers must run, not just the first.
                await reader.Initialize();
                Assert.True(await first.Task.Within() && await second.Task.Within());
                reader.Dispose();
            }
        }

        // Under Mono a vanished pty only reads as empty lines, so a line that cannot be decoded
        // stands in for a read that fails.
        private class FailingEncoding : ASCIIEncoding
        {
            /// <summary>
            /// Every decoded line throws, so the first line read fails.
            /// </summary>
            public override string GetString(byte[] bytes, int index, int count) => throw new IOException("line lost");
        }

        [Fact]
        public async Task AReadThatFailsRaisesFailure()
        {
            using (var dev = new Device())
            {
                var failure = new TaskCompletionSource<Exception>();
                var reader = await Ui.Run(() => new PortMonitorThread(dev.Port));
                reader.Failure += ex => failure.TrySetResult(ex);
                // The encoding is set before Initialize, so the port decodes with it from the
                // first line.
                reader.Port.Encoding = new FailingEncoding();
                await reader.Initialize();
                // Failure carries the thrown exception itself.
                Assert.Equal("line lost", (await failure.Task.Within()).Message);
                reader.Dispose();
            }
        }
    }
}
