using System;
using Helpers;
using System.Threading.Tasks;
using System.Threading;
using System.IO.Ports;

namespace MagComm
{
    /// <summary>
    /// Serialises every port write onto one message-pump thread so commands never interleave on the
    /// wire.
    /// </summary>
    internal class PortWriterThread : IDisposable
    {
        private MsgPumpThread m_thread;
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
                m_pwt.m_port.Write(m_str);
                return true;
            }
        }

        public Task WriteStringAsync(string str)
        {
            // Returns null, not a task, once Dispose has cleared m_thread.
            return m_thread?.PostActionAsync<bool>(new WriteString(str, this));
        }

        public Task IssueCommandAsync(Command cmd)
        {
            byte cmd_byte = (byte)cmd;
            // Public callers are held to the Command range 7..23; the private values 0..6 reach
            // IssueCmdAsync only from inside the assembly.
            if (cmd_byte < (byte)Command.RFLockOn || cmd_byte > (byte)Command.LaserOn)
                throw new ArgumentOutOfRangeException();
            return IssueCmdAsync(cmd_byte);
        }

        /// <summary>
        /// Maps each command value to the single character the device firmware expects; values
        /// outside the table throw.
        /// </summary>
        internal Task IssueCmdAsync(byte cmd)
        {
            char val;
            //have to use brute-force method to convert the 'Command' values into the values of the characters the device uses to identify commands
            switch (cmd)
            {
                case (byte)Command.AutoStart:           val = (char)62; break;	//'>'
                case (byte)Command.CellHeaterOff:       val = (char)43; break;	//'+'
                case (byte)Command.CellHeaterOn:        val = (char)44; break;	//','
                case (byte)Command.ISROff:              val = (char)98; break;	//'b'
                case (byte)Command.ISROn:               val = (char)97; break;	//'a'
                case (byte)Command.Laser1LockOff:       val = (char)48; break;	//'0'
                case (byte)Command.Laser1LockOn:        val = (char)47; break;	//'/'
                case (byte)Command.Laser2LockOff:       val = (char)50; break;	//'2'
                case (byte)Command.Laser2LockOn:        val = (char)49; break;	//'1'
                case (byte)Command.LaserOff:            val = (char)35; break;	//'#'
                case (byte)Command.LaserOn:             val = (char)34; break;	//'"'
                case (byte)Command.LineFilterOff:       val = (char)122; break;	//'z'
                case (byte)Command.LineFilterOn:        val = (char)121; break;	//'y'
                case (byte)Command.ResetMag:            val = (char)95; break;	//'_'
                case (byte)Command.RFLockOff:           val = (char)67; break;	//'C'
                case (byte)Command.RFLockOn:            val = (char)66; break;	//'B'
                case (byte)Command.ZeroCycleCounter:    val = (char)94; break;	//'^'

                case (byte)PrivateCommands.CycleDecimationTime: val = (char)111; break;	//'o'
                case (byte)PrivateCommands.GetDataRate:         val = (char)112; break;	//'p'
                case (byte)PrivateCommands.GetFirmware:         val = (char)115; break;	//'s'
                case (byte)PrivateCommands.GetLineFilterStatus: val = (char)88; break;	//'X'
                case (byte)PrivateCommands.GetRFLockStatus:     val = (char)65; break;	//'A'
                case (byte)PrivateCommands.GetSerialNumber:     val = (char)113; break;	//'q'
                case (byte)PrivateCommands.GetState:            val = (char)114; break;	//'r'
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return WriteStringAsync(val.ToString());
        }

        public void Dispose()
        {
            // Exchange ensures the message loop is exited only once, and later writes see null.
            var x = Interlocked.Exchange(ref m_thread, null);
            x?.ExitMsgLoop();
        }
    }
}
