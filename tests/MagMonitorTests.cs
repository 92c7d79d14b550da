/*
 * Drives frmMain through its controls, as a user would, against a Device whose port it connects
 * to, then checks the data file the form wrote. Each test opens the form on the UI thread, clicks
 * buttons with PerformClick and waits on the status label until recording or stopping shows.
 * Private fields are read by reflection: the form's ErrorProvider for validation messages, and
 * m_monitor to change the device's rate while recording. The last two tests call FileNameGen and
 * SaveTextData directly, with a Monitor on the same Device.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using MagComm;
using MagMonitor;
using Xunit;
using Monitor = MagComm.Monitor;

namespace Tests
{
    public class MagMonitorTests
    {
        /// <summary>
        /// The ErrorProvider on which BaseValidatingForm sets its messages, read by reflection.
        /// </summary>
        private static readonly FieldInfo s_error = typeof(BaseValidatingForm).GetField("error", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// frmMain's current Monitor, which is null while no session is open.
        /// </summary>
        private static readonly FieldInfo s_monitor = typeof(frmMain).GetField("m_monitor", BindingFlags.NonPublic | BindingFlags.Instance);

        private static string NewFolder()
        {
            // A new folder for each test, so the single file a recording makes can be found with
            // Single.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The main window as Program creates it, shown on the UI thread, with the file template set.
        private static Task<frmMain> Open(string port, string template) => Ui.Run(() =>
        {
            var form = new frmMain(port);
            form.Controls["txtFile"].Text = template;
            form.Show();
            return form;
        });

        /// <summary>
        /// Buttons are clicked on the UI thread, where the form lives.
        /// </summary>
        private static Task Click(Form form, string button) => Ui.Run(() => ((Button)form.Controls[button]).PerformClick());

        /// <summary>
        /// The status label shows "Connecting...", "&lt;n&gt; readings, last &lt;value&gt; nT",
        /// "Stopped" or a failure message.
        /// </summary>
        private static string Status(Form form) => form.Controls["lblStatus"].Text;

        [Fact]
        public async Task StartRecordsReadingsToAFileNamedFromTheTemplateAndStopClosesIt()
        {
            var dir = NewFolder();
            using (var dev = new Device("--sn 4711"))
            {
                // With serial 4711, the template becomes mag_4711_ plus today's date as
                // yyyy-MM-dd, then .txt.
                var form = await Open(dev.Port, Path.Combine(dir, "mag_<sn>_<d>.txt"));
                await Click(form, "btnStart");
                await Ui.Until(() => Status(form).Contains("readings"));
                // The same button now reads Stop; waiting for "Stopped" makes sure the file is
                // closed before it is read.
                await Click(form, "btnStart");
                await Ui.Until(() => Status(form) == "Stopped");
                await Ui.Run(() => form.Close());

                var file = Directory.GetFiles(dir).Single();
                Assert.Equal($"mag_4711_{DateTime.Now:yyyy-MM-dd}.txt", Path.GetFileName(file));
                var lines = File.ReadAllLines(file);
                // The header opens with the serial number and the decimation time of 100.
                Assert.Equal(new[] { "*Start Header*", "SN: 4711", "DT: 100" }, lines.Take(3));
                // Data lines follow "*End Header*", and the last line, "Closing", is written when
                // the file is closed.
                var data = lines.SkipWhile(l => l != "*End Header*").Skip(1).ToList();
                Assert.Equal("Closing", data.Last());
                Assert.NotEmpty(data.Take(data.Count - 1));
                // The first comma-separated field is the reading in nT, within 10 of 50000.
                Assert.All(data.Take(data.Count - 1), l => Assert.InRange(double.Parse(l.Split(',')[0]), 49990, 50010));
            }
        }

        [Fact]
        public async Task StartIsRefusedForAnEmptyPortOrAnUnknownTag()
        {
            var form = await Open("", "mag_<sn>.txt");
            var error = (ErrorProvider)s_error.GetValue(form);
            // An empty port stops Start at validation, and the button keeps its Start text.
            await Click(form, "btnStart");
            Assert.Equal("This field cannot be empty", error.GetError(form.Controls["txtPort"]));
            Assert.Equal("Start", form.Controls["btnStart"].Text);

            form.Controls["txtPort"].Text = "/dev/null";
            // <serial> is not a known tag, so the file box is flagged while the now-filled port
            // box is not, and /dev/null is never opened.
            form.Controls["txtFile"].Text = "mag_<serial>.txt";
            await Click(form, "btnStart");
            Assert.Equal("", error.GetError(form.Controls["txtPort"]));
            Assert.NotEqual("", error.GetError(form.Controls["txtFile"]));
            Assert.Equal("Start", form.Controls["btnStart"].Text);
            await Ui.Run(() => form.Close());
        }

        [Fact]
        public async Task RawDataWindowKeepsTakingLinesWhileRecordingAndClosingTheMainWindowStopsRecording()
        {
            var dir = NewFolder();
            using (var dev = new Device())
            {
                var form = await Open(dev.Port, Path.Combine(dir, "raw.txt"));
                // The Raw Data window is opened before Start, so its handler is already on RawData
                // when recording begins.
                await Click(form, "btnRawData");
                var raw = Application.OpenForms.OfType<frmBaseDispMsg>().Single(f => f.Text == "Raw Data");
                await Click(form, "btnStart");
                await Ui.Until(() => Status(form).Contains("readings"));
                // The stand-in's fastest rate (100 -> 50 -> 20 ms) scrolls Raw Data most.
                var monitor = (Monitor)s_monitor.GetValue(form);
                // Cycled twice from 100 ms, the second reply is the 20 ms rate.
                await monitor.CycleDecimationTimeAsync().Within();
                Assert.Equal("20", await monitor.CycleDecimationTimeAsync().Within());

                // Counts the lines shown in the Raw Data window's text box.
                int Lines() => raw.Controls["txtDiag"].Text.Split('\n').Length;
                // The first word of the status, as in "12 readings, last …", is the total count.
                int Count() => int.Parse(Status(form).Split(' ')[0]);
                var lines = Lines();
                // After 300 more raw lines, the saved count must still rise, showing that a busy
                // Raw Data window does not keep the timer from recording.
                await Ui.Until(() => Lines() > lines + 300);
                var count = Count();
                await Ui.Until(() => Count() > count);
                // The device's replies (such as "#SN…") come between its data lines.
                Assert.True(raw.Controls["txtDiag"].Text.Split('\n').Count(l => l.StartsWith("!")) > 300);

                // Closing with a session open is deferred until StopAsync has run, so the test
                // waits for the form to be disposed.
                await Ui.Run(() => form.Close());
                await Ui.Until(() => form.IsDisposed);
                // The file ends with "Closing", so the shutdown closed it.
                Assert.Equal("Closing", File.ReadAllLines(Path.Combine(dir, "raw.txt")).Last());
            }
        }

        [Fact]
        public async Task FileNameGenReplacesKnownTagsAndReportsUnknownOnes()
        {
            var name = "a<sn>b<x>c<d>";
            // <x> is unknown, so RemoveTags returns true; all tags, known or not, are stripped.
            Assert.True(FileNameGen.RemoveTags(ref name));
            Assert.Equal("abc", name);
            name = "<sn><d><dt>";
            // <sn>, <d> and <dt> are all known tags.
            Assert.False(FileNameGen.RemoveTags(ref name));

            using (var dev = new Device("--sn 99"))
            {
                var monitor = await Ui.Run(() => new Monitor(dev.Port));
                await monitor.Initialize();
                // A short timeout makes the unanswered request below fail quickly.
                monitor.PropertyTimeout = 300;
                await FileNameGen.InitializeReplacements(monitor);
                // Known tags get the serial number and the date; the unknown <what> is dropped.
                Assert.Equal($"99_{DateTime.Now:yyyy-MM-dd}_", FileNameGen.ReplaceTags("<sn>_<d>_<what>"));

                // A device that does not answer leaves the serial number unknown.
                monitor.ReceiveData = false;
                await FileNameGen.InitializeReplacements(monitor);
                Assert.Equal(FileNameGen.UNKNOWN_SN, FileNameGen.ReplaceTags("<sn>"));
                monitor.Dispose();
            }
        }

        [Fact]
        public async Task SaveTextDataSkipsInvalidReadingsUnlessSaveInvalidIsSet()
        {
            var path = Path.Combine(NewFolder(), "data.txt");
            using (var dev = new Device())
            {
                var monitor = await Ui.Run(() => new Monitor(dev.Port));
                await monitor.Initialize();
                var save = await SaveTextData.CreateSaveFile(path, monitor);
                // A Reading takes the value, validity, counter and strength; the second, invalid
                // reading is skipped.
                save.SaveReading(new Reading(1.5, true, 1, 2));
                save.SaveReading(new Reading(2.5, false, 2, 3));
                // Once SaveInvalid is set, invalid readings are written too, with a null counter
                // and strength written as empty fields.
                save.SaveInvalid = true;
                save.SaveReading(new Reading(3.5, false, null, null));
                await save.Close();

                // Many readings at once, as one timer tick hands them on, are all written in order
                // before the file is closed.
                var many = await Ui.Run(() => SaveTextData.CreateSaveFile(path + "2", monitor));
                await Ui.Run(() =>
                {
                    for (int i = 0; i < 5000; i++)
                        many.SaveReading(new Reading(i, true, i, 0));
                    return many.Close();
                });
                monitor.Dispose();
                // Read in one piece: under Mono a buffered read of a file this size now and then
                // loses the byte at 4096 (a second read of the same file is right).
                var text = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path + "2"));
                var data = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).SkipWhile(l => l != "*End Header*").Skip(1);
                Assert.Equal(Enumerable.Range(0, 5000).Select(i => $"{i},True,{i},0").Concat(new[] { "Closing" }), data);
            }
            var lines = File.ReadAllLines(path);
            // Each line reads "value,valid,counter,strength", and the file ends with "Closing".
            Assert.Equal(new[] { "1.5,True,1,2", "3.5,False,,", "Closing" }, lines.Skip(lines.Length - 3));
        }
    }
}
