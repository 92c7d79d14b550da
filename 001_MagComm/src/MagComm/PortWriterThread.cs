/*
 * Sends text and device commands to a serial port by posting write jobs to a MsgPumpThread.
 * IssueCommandAsync accepts Command values 7 to 23, and IssueCmdAsync turns each command byte into
 * the single character the device expects. WriteStringAsync wraps the text in a WriteString job
 * and posts it to the pump thread. Dispose stops the pump's message loop but leaves the port
 * alone.
 */
using System;
using Helpers;
using System.Threading.Tasks;
using System.Threading;
using System.IO.Ports;

namespace MagComm
{
    internal class PortWriterThread : IDisposable
    {
        private MsgPumpThread m_thread;
        /// <summary>
        /// The port comes from the caller; nothing here closes or disposes it.
        /// </summary>
        private SerialPort m_port;

        public PortWriterThread(SerialPort port)
        {
            m_thread = new MsgPumpThread();
            m_port = port;
        }

        private class WriteString : IPerformFunc<bool>
        {
            private PortWriterThread m_pwt;
            private string m_str;

            public WriteString(string str, PortWriterThread pwt)
            {
                m_str = str;
                m_pwt = pwt;
            }

            public bool Perform()
            {
                // The port is read through the owner when the job runs, and any exception from
                // Write leaves Perform unhandled.
                m_pwt.m_port.Write(m_str);
                return true;
            }
        }

        public Task WriteStringAsync(string str)
        {
            // After Dispose the pump reference is null, so this returns a null Task instead of
            // throwing.
            return m_thread?.PostActionAsync<bool>(new WriteString(str, this));
        }

        public Task IssueCommandAsync(Command cmd)
        {
            byte cmd_byte = (byte)cmd;
            // Only Command values 7 to 23 pass; for example (Command)5 throws, while
            // ZeroCycleCounter (13) is issued.
            if (cmd_byte < (byte)Command.RFLockOn || cmd_byte > (byte)Command.LaserOn)
                throw new ArgumentOutOfRangeException();
            return IssueCmdAsync(cmd_byte);
        }

        /// <summary>
        /// Internal, so PrivateCommands values 0 to 6 can also be sent; they sit below the public
        /// range, so a single switch over bytes covers both.
        /// </summary>
        internal Task IssueCmdAsync(byte cmd)
        {
            char val;
            //have to use brute-force method to convert the 'Command' values into the values of the characters the device uses to identify commands
            switch (cmd)
            {
                case (byte)Command.AutoStart:           val = '>'; break;
                case (byte)Command.CellHeaterOff:       val = '+'; break;
                case (byte)Command.CellHeaterOn:        val = ','; break;
                case (byte)Command.ISROff:              val = 'b'; break;
                case (byte)Command.ISROn:               val = 'a'; break;
                case (byte)Command.Laser1LockOff:       val = '0'; break;
                case (byte)Command.Laser1LockOn:        val = '/'; break;
                case (byte)Command.Laser2LockOff:       val = '2'; break;
                case (byte)Command.Laser2LockOn:        val = '1'; break;
                case (byte)Command.LaserOff:            val = '#'; break;
                case (byte)Command.LaserOn:             val = '"'; break;
                case (byte)Command.LineFilterOff:       val = 'z'; break;
                case (byte)Command.LineFilterOn:        val = 'y'; break;
                case (byte)Command.ResetMag:            val = '_'; break;
                case (byte)Command.RFLockOff:           val = 'C'; break;
                case (byte)Command.RFLockOn:            val = 'B'; break;
                case (byte)Command.ZeroCycleCounter:    val = '^'; break;

                case (byte)PrivateCommands.CycleDecimationTime: val = 'o'; break;
                case (byte)PrivateCommands.GetDataRate:         val = 'p'; break;
                case (byte)PrivateCommands.GetFirmware:         val = 's'; break;
                case (byte)PrivateCommands.GetLineFilterStatus: val = 'X'; break;
                case (byte)PrivateCommands.GetRFLockStatus:     val = 'A'; break;
                case (byte)PrivateCommands.GetSerialNumber:     val = 'q'; break;
                case (byte)PrivateCommands.GetState:            val = 'r'; break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The command goes out as one character with no line terminator; for example, LaserOn
            // (23) sends '"'.
            return WriteStringAsync(val.ToString());
        }

        public void Dispose()
        {
            // The exchange lets only the first Dispose call stop the loop, and later writes see
            // null.
            var thread = Interlocked.Exchange(ref m_thread, null);
            thread?.ExitMsgLoop();
        }
    }
}
