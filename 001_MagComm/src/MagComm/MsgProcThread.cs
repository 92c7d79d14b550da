/*
 * Each instance runs its own background thread that takes raw message strings from the port
 * monitor's shared collection and dispatches on the first character. Several instances read the
 * same collection. Every message is first raised as raw data. '!' messages are parsed, scaled,
 * filtered and queued as readings on the monitor. '#' replies complete pending property requests
 * in the monitor's AsyncPropertyMgr. '*' messages become State flags passed to OnStateChanged.
 * Anything else that is malformed or unknown is reported through OnUnexpectedMsg.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace MagComm
{
    /// <summary>
    /// Background thread that takes the messages collected by the port monitor
    /// and processes them into readings, property values and state changes
    /// </summary>
    internal class MsgProcThread
    {
        private const double NANO_TESLA_MULT = 0.00016640756600940464;

        private const int MAX_COL_CAPACITY = 100; //Max number for the raw data collection
        private PortMonitorThread m_pmt;

        private Monitor m_monitor;

        private static Regex m_rexData;

        static MsgProcThread()
        {
            // The pattern is anchored at both ends, with optional parts. For example,
            // "!-1234@57^12" gives dat -1234, str 57 and cnt 12, while "!1234" gives only dat; any
            // extra character makes the match fail.
            m_rexData = new Regex("^!(?<dat>-?\\d+)(@(?<str>\\d+))?(\\^(?<cnt>\\d+))?$",
                            RegexOptions.Compiled);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pmt">PortMonitorThread object for monitoring</param>
        public MsgProcThread(PortMonitorThread pmt, Monitor monitor)
        {
            var thread = new Thread(Worker);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.AboveNormal;
            thread.Name = "Data Processor";

            m_monitor = monitor;
            m_pmt = pmt;
            // The thread starts only after m_pmt and m_monitor are set, because Worker reads m_pmt
            // at once.
            thread.Start();
        }

        private void Worker()
        {
            var msgCol = m_pmt.m_collection;

            while (!msgCol.IsCompleted)
            {
                string msg = null;
                try
                {
                    // If Take throws InvalidOperationException, msg stays null, nothing is
                    // processed and the loop checks IsCompleted again.
                    msg = msgCol.Take();
                }
                catch (InvalidOperationException) { }

                if (msg != null)
                { Process(msg); }
            }
        }

        private void Process(string msg)
        {
            m_monitor.OnRawDataReceived(msg);
            // A one-character message is raised as raw data but is otherwise dropped. The length
            // check also guarantees that msg[1] exists for the '*' case.
            if (msg.Length > 1)
            {
                switch (msg[0])
                {
                    case '!':
                        ProcessData(msg);
                        break;
                    case '#':
                        ProcessQuery(msg);
                        break;
                    case '*':
                        UpdateState(msg[1]);
                        break;
                    default:
                        m_monitor.OnUnexpectedMsg(msg);
                        break;
                }
            }
        }

        private void UpdateState(char newState)
        {
            // Any character other than '0' to '5' returns without calling OnStateChanged. For
            // example, '3' yields LaserOn, LaserLocked and RFLocked.
            var retVal = State.LaserOff;
            switch (newState)
            {
                default:
                    return;
                case '0':
                    retVal = State.LaserOff;
                    break;
                case '1':
                    retVal = State.LaserOn;
                    break;
                case '2':
                    retVal = State.LaserOn | State.LaserLocked;
                    break;
                case '3':
                    retVal = State.LaserOn | State.LaserLocked | State.RFLocked;
                    break;
                case '4':
                    retVal = State.LaserOn | State.LaserLocked | State.CellLocked;
                    break;
                case '5':
                    retVal = State.LaserOn | State.LaserLocked | State.RFLocked | State.CellLocked;
                    break;
            }

            m_monitor.OnStateChanged(retVal);
        }

        private void ProcessData(string data)
        {
            var match = m_rexData.Match(data);
            if (!match.Success)
            {
                m_monitor.OnUnexpectedMsg(data);
                return;
            }

            // The count and strength are optional: a failed parse leaves them null instead of
            // dropping the reading. For example, str "300" overflows byte.Parse and gives a null
            // strength.
            int? cnt = null;

            try
            {
                if (match.Groups["cnt"].Success)
                { cnt = int.Parse(match.Groups["cnt"].Value); }
            }
            catch { }

            byte? strength = null;
            try
            {
                if (match.Groups["str"].Success)
                { strength = byte.Parse(match.Groups["str"].Value); }
            }
            catch { }

            try
            {
                // If dat overflows int.Parse, the exception is swallowed and the whole reading is
                // lost.
                double dat = int.Parse(match.Groups["dat"].Value) * NANO_TESLA_MULT;

                // With no Filter set, every reading is marked valid; the filter receives the
                // scaled value.
                var valid = m_monitor.Filter?.FilterData(dat) ?? true;
                m_monitor.m_readings.Enqueue(new Reading(dat, valid, cnt, strength));
            }
            catch { }
        }

        private void ProcessQuery(string response)
        {
            string propName = null;
            // The length must exceed 3 so that a value follows the two-letter code. For example,
            // "#SN123" sets SerialNum to "123", while "#SN" alone is reported as unexpected.
            if (response[0] == '#' && response.Length > 3)
            {
                switch (response.Substring(1, 2))
                {
                    case "DT":
                        propName = Monitor.DECIMATION_TIME_PROP;
                        break;
                    case "FW":
                        propName = Monitor.FIRMWARE_PROP;
                        break;
                    case "SN":
                        propName = Monitor.SERIAL_NUM_PROP;
                        break;
                    case "LF":
                        propName = Monitor.LINE_FILTER_PROP;
                        break;
                    case "RF":
                        propName = Monitor.RF_LOCK_PROP;
                        break;
                    default:
                        m_monitor.OnUnexpectedMsg(response);
                        return;
                }

                // The result of SetAsyncProp is ignored, so a reply with no pending request is
                // silently dropped, unlike a state change, which OnStateChanged reports.
                m_monitor.m_props.SetAsyncProp(propName, response.Substring(3));
            }
            else
            {
                m_monitor.OnUnexpectedMsg(response);
            }
        }
    }
}
