using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Tests
{
    // Runs the device stand-in (stubs/magdevice.py) on a pseudo-terminal linked at a new path.
    public sealed class Device : IDisposable
    {
        private readonly Process m_proc;

        public Device(string options = "")
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            Port = Path.Combine(Path.GetTempPath(), "magdev-" + Guid.NewGuid().ToString("N"));
            var script = Path.Combine(dir.FullName, "stubs", "magdevice.py");
            m_proc = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" \"{Port}\" {options}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
                Thread.Sleep(50);
        }

        public string Port { get; }

        public void Dispose()
        {
            m_proc.Kill();
            m_proc.WaitForExit();
            File.Delete(Port);
        }
    }

    // One thread with a Windows Forms message loop for every test. Under Mono each
    // WindowsFormsSynchronizationContext posts to the thread that created the first one, so this
    // thread makes it before any form, Monitor or message pump is created.
    public static class Ui
    {
        private static SynchronizationContext s_sync;

        static Ui()
        {
            // The thread must not touch this class's fields while its static constructor runs.
            var ready = new ManualResetEventSlim();
            SynchronizationContext sync = null;
            var thread = new Thread(() =>
            {
                sync = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(sync);
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            s_sync = sync;
        }

        public static Task<T> Run<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>();
            s_sync.Post(async o =>
            {
                try { tcs.SetResult(await func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);
            return tcs.Task;
        }

        public static Task<T> Run<T>(Func<T> func) => Run(() => Task.FromResult(func()));

        public static Task Run(Func<Task> func) => Run(async () => { await func(); return 0; });

        public static Task Run(Action action) => Run(() => { action(); return 0; });

        // Waits up to ten seconds for a condition that the device or a form fulfils.
        public static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Xunit.Assert.True(condition());
        }

        // Fails a test whose device or form does not answer in ten seconds, rather than hanging.
        public static async Task<T> Within<T>(this Task<T> task)
        {
            Xunit.Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }
    }
}
