/*
 * Runs one recording session at a time. Start checks the port and file template, creates a
 * Monitor, connects its events to the status label and to the form's RawData event, and calls
 * Initialize. Only when PortInitialized arrives are the name tags replaced, the data file created
 * and the 250 ms timer started; each tick moves the monitor's queued readings into the file. While
 * a session is open, connecting or recording, m_monitor is non-null. The same button, or closing
 * the window, ends the session through StopAsync, which closes the file before disposing the
 * monitor. Raw Data windows subscribe to RawData and post each line onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MagComm;
using Monitor = MagComm.Monitor;

namespace MagMonitor
{
    // The main window: records the readings of the magnetometer on the given port to a data file
    // whose name is made from a template with FileNameGen's tags.
    internal partial class frmMain : BaseValidatingForm
    {
        /// <summary>
        /// Non-null from Start until StopAsync, including while still connecting; btnStart_Click
        /// and frmMain_FormClosing use it to tell whether a session is open.
        /// </summary>
        private Monitor m_monitor;
        /// <summary>
        /// Stays null until PortInitialized has produced the data file, so StopAsync may find no
        /// file to close.
        /// </summary>
        private ISaveData m_save;
        /// <summary>
        /// Buffer reused on every tick; GetReadings replaces its contents, so Count covers only
        /// that tick's readings.
        /// </summary>
        private List<Reading> m_readings = new List<Reading>();
        /// <summary>
        /// Running total shown in the status line; each Start resets it.
        /// </summary>
        private int m_count;

        // Raised on the monitor's processing thread for every line the device sends.
        private event MessageHandler RawData;

        public frmMain(string portName)
        {
            InitializeComponent();
            txtPort.Text = portName;
        }

        private void frmMain_Validating(object sender, CancelEventArgs e)
        {
            TestForEmpty(txtPort, e);
            TestForEmpty(txtFile, e);

            var name = txtFile.Text;
            // RemoveTags works on a copy and returns true when the template holds a tag it does
            // not know: "a<sn>b<x>c<d>" returns true because of <x>, while "<sn><d><dt>" passes.
            if (FileNameGen.RemoveTags(ref name))
            {
                error.SetError(txtFile, "The file name holds an unknown tag");
                e.Cancel = true;
            }
        }

        private async void btnStart_Click(object sender, EventArgs e)
        {
            // The button toggles: when a session is open, a click stops it.
            if (m_monitor != null)
            {
                await StopAsync();
                return;
            }

            // When validation fails, nothing is created and the button keeps its Start text.
            if (!PerformValidation())
                return;

            m_count = 0;
            m_monitor = new Monitor(txtPort.Text);
            m_monitor.PortInitFailure += msg => lblStatus.Text = msg;
            m_monitor.Failure += ex => lblStatus.Text = ex.Message;
            m_monitor.PortInitialized += Monitor_PortInitialized;
            // Lines go through the form's own event, so a Raw Data window opened before Start, or
            // kept across sessions, still receives them.
            m_monitor.RawDataReceived += msg => RawData?.Invoke(msg);
            // The text changes before Initialize is awaited, so a click while still connecting
            // already stops the session.
            btnStart.Text = "Stop";
            lblStatus.Text = "Connecting...";
            await m_monitor.Initialize();
        }

        private async void Monitor_PortInitialized()
        {
            // The monitor is captured because StopAsync may clear m_monitor during the awaits
            // below.
            var monitor = m_monitor;
            await FileNameGen.InitializeReplacements(monitor);
            // ReplaceTags fills in the values that InitializeReplacements read; with serial 4711,
            // "mag_<sn>_<d>.txt" becomes mag_4711_ followed by today's date as yyyy-MM-dd.
            var save = await SaveTextData.CreateSaveFile(FileNameGen.ReplaceTags(txtFile.Text), monitor);

            // Stop may have been pressed while the device was being asked.
            if (monitor != m_monitor)
            {
                await save.Close();
                return;
            }

            m_save = save;
            lblStatus.Text = "Recording";
            // The timer starts only once m_save is set, so each tick has a file to write to.
            tmrReadings.Start();
        }

        private void tmrReadings_Tick(object sender, EventArgs e)
        {
            m_monitor.GetReadings(m_readings);
            if (m_readings.Count == 0)
                return;

            foreach (var reading in m_readings)
                m_save.SaveReading(reading);

            m_count += m_readings.Count;
            // The status reads like "12 readings, last 50000.1 nT", taking the Data of this tick's
            // last reading.
            lblStatus.Text = $"{m_count} readings, last {m_readings[m_readings.Count - 1].Data} nT";
        }

        private async Task StopAsync()
        {
            // The timer stops first, and both fields are cleared before any await, so no tick and
            // no late PortInitialized uses the old monitor or file.
            tmrReadings.Stop();
            var monitor = m_monitor;
            var save = m_save;
            m_monitor = null;
            m_save = null;

            // The file is closed before the monitor is disposed; save is null if Stop came while
            // still connecting.
            if (save != null)
                await save.Close();
            monitor.Dispose();

            btnStart.Text = "Start";
            lblStatus.Text = "Stopped";
        }

        // The window stays open until the data file is closed and the monitor disposed.
        private async void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_monitor == null)
                return;

            // Closing is cancelled while StopAsync runs; the second Close finds m_monitor null and
            // goes through.
            e.Cancel = true;
            await StopAsync();
            Close();
        }

        private void btnRawData_Click(object sender, EventArgs e)
        {
            var frm = new frmBaseDispMsg("Raw Data");
            // Captured on the click, which runs on the UI thread; RawData is raised on the
            // monitor's processing thread, so each line is posted back here.
            var ui = SynchronizationContext.Current;
            MessageHandler show = msg => ui.Post(o =>
            {
                // A post can arrive after the window has closed, so a disposed window is skipped.
                if (!frm.IsDisposed)
                    frm.AppendLine(msg);
            }, null);

            RawData += show;
            // The handler is removed when the window closes, so a closed window takes no more
            // lines.
            frm.FormClosed += (s, a) => RawData -= show;
            frm.Show(this);
        }
    }
}
