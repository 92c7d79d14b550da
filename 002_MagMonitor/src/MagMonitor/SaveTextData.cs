using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MagComm;
using Monitor = MagComm.Monitor;

namespace MagMonitor
{
    // Used to save data to a stream.
    // Each line is in a text format.
    // The data is written in a special format.
    // The user must call the Close method when finished.
    internal class SaveTextData : ISaveData
    {
        private StreamWriter m_sw;
        private Task m_prevWrite = Task.CompletedTask; // used to write the log in the background

        private const int BUFFER_SIZE = 16384;

        private SaveTextData(string path, Monitor monitor, string serial, string rate)
        {
            // Passing false overwrites an existing file at path instead of appending to it.
            m_sw = new StreamWriter(path, false, Encoding.ASCII, BUFFER_SIZE);

            // The header is written synchronously and stays in the 16384-byte buffer until it
            // fills or Close flushes it, so it always precedes any reading written later.
            m_sw.WriteLine("*Start Header*");
            m_sw.WriteLine($"SN: {serial}");
            m_sw.WriteLine($"DT: {rate}");
            m_sw.WriteLine($"TS: {DateTime.Now.ToString("dddd MMMM d, yyyy HH:mm:ss.fffff")}");
            m_sw.WriteLine("Line Format: <Data in nT>,<valid>,<counter>,<strength>");
            m_sw.WriteLine("*End Header*");
        }

        public static async Task<ISaveData> CreateSaveFile(string path, Monitor monitor)
        {
            string sn = FileNameGen.SerialNumber;
            string dr = null;
            // The serial number is queried from the device only when FileNameGen has none cached;
            // if the query does not succeed, the UNKNOWN_SN placeholder is written instead.
            if (sn == null)
                await Helper.GetAsyncValue(monitor.GetSerialNumberAsync, v => sn = v, () => sn = FileNameGen.UNKNOWN_SN, 3);

            // The rate is always queried, falling back to UNKNOWN_DT, so the header never holds a
            // null value.
            await Helper.GetAsyncValue(monitor.GetDecimationTimeAsync, v => dr = v, () => dr = FileNameGen.UNKNOWN_DT, 3);

            return new SaveTextData(path, monitor, sn, dr);
        }

        public bool SaveInvalid { get; set; }

        // Close the file.
        public async Task Close()
        {
            // Exchange lets only one caller get the writer, so a second Close does nothing instead
            // of closing it twice.
            StreamWriter sw = Interlocked.Exchange(ref m_sw, null);
            if (sw != null)
            {
                // wait for the readings still being written
                await Task.WhenAny(m_prevWrite);
                await sw.WriteLineAsync("Closing");

                sw.Close();
                sw.Dispose();
            }
        }


        // save a reading to the file.  It will save it on a background thread.
        // this routine will not wait for the reading to be written to disk before returning.
        public async void SaveReading(Reading reading)
        {
            // The method is async void, so an exception left unhandled here would not return to
            // the caller.
            try
            {
                // write the reading to the file in the background, once the previous write
                // operation has finished, whether it failed or not
                if (reading.Valid || SaveInvalid)
                {
                    var sw = m_sw;
                    m_prevWrite = m_prevWrite.ContinueWith(t => sw.WriteLineAsync($"{reading.Data},{reading.Valid},{reading.Counter},{reading.Strength}")).Unwrap();
                    await m_prevWrite;
                }
            }
            catch { }  // just eat any exceptions
        }
    }
}
