using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MagComm
{
    /// <summary>
    /// Class for monitoring the data port of an Zalrora device
    /// </summary>
    public sealed class Monitor : IDisposable
    {
        internal ConcurrentQueue<Reading> m_readings;

        private PortMonitorThread m_monitorThread;
        private PortWriterThread m_writerThread;

        private const int INIT_TIMEOUT = 3000; //mSec. timeout for port init
        private const int INITIAL_PROC_COUNT = 16; //Number of processing threads to initially create

        //Property names
        internal const string STATE_PROP = "State";
        internal const string LINE_FILTER_PROP = "LineFilter";
        internal const string RF_LOCK_PROP = "RFLock";
        internal const string DECIMATION_TIME_PROP = "DataRate";
        internal const string SERIAL_NUM_PROP = "SerialNum";
        internal const string FIRMWARE_PROP = "Firmware";

        internal AsyncPropertyMgr m_props = new AsyncPropertyMgr();
        private List<MsgProcThread> m_procThreads = new List<MsgProcThread>();

        public int PropertyTimeout { get; set; } = INIT_TIMEOUT; 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portName">Name of the port to monitor</param>
        public Monitor(string portName)
        {
            m_readings = new ConcurrentQueue<Reading>();
            m_monitorThread = new PortMonitorThread(portName);
            m_writerThread = new PortWriterThread(m_monitorThread.Port);
            m_monitorThread.DataOverflow += OnDataOverflow;

            AddNewProcThread(INITIAL_PROC_COUNT);
        }

        /// <summary>
        /// Initializes the monitoring and write threads and the port the threads are
        /// monitoring.
        /// This should be called before doing anything else
        /// </summary>
        public Task Initialize()
        {
            return m_monitorThread.Initialize();
        }

        /// <summary>
        /// Send a string to the port. This is a fire-and-forget operation.
        /// </summary>
        /// <param name="cmd"></param>
        public void IssueCmd(string cmd)
        { m_writerThread.WriteStringAsync(cmd); }

        /// <summary>
        /// Sends one of the public commands to the device
        /// </summary>
        /// <param name="cmd">Command to send</param>
        /// <returns>Task to await the write</returns>
        public Task IssueCommandAsync(Command cmd)
        { return m_writerThread.IssueCommandAsync(cmd); }

        /// <summary>
        /// Gets the state of the MCU. This information is extremely useful and you are encouraged
        /// to check the state of the MCU before proceeding
        /// </summary>
        /// <returns>State object containing the necessary flags</returns>
        public Task<State> GetStateAsync()
        {
            // The request is registered before the command is sent, so a fast reply can never
            // arrive before anyone is waiting for it.
            var task = m_props.GetPropAsync(STATE_PROP, PropertyTimeout, new ConvState());
            // The reply arrives as a '*' message routed through OnStateChanged.
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.GetState);
            return task;
        }

        /// <summary>
        /// Retrieves the status of the online noise cancelling
        /// Uses GetPropAsync(...)
        /// </summary>
        /// <returns></returns>
        public Task<bool> GetLineFilterStatus()
        {
            var task = m_props.GetPropAsync(LINE_FILTER_PROP, PropertyTimeout, new ConvBool());
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.GetLineFilterStatus);
            return task;
        }

        public Task<bool> SetLineFilterStatus(bool on)
        {
            // The device answers a set command with the new value, so the set is awaited as a
            // LineFilter property reply.
            var task = m_props.GetPropAsync(LINE_FILTER_PROP, PropertyTimeout, new ConvBool());
            var cmd = on ? Command.LineFilterOn : Command.LineFilterOff;
            m_writerThread.IssueCmdAsync((byte)cmd);
            return task;
        }

        /// <summary>
        /// Retrieves the RF lock status from the MCU
        /// Uses GetPropAsync(...)
        /// </summary>
        /// <returns>Task to await reception</returns>
        public Task<bool> GetRFLockStatus()
        {
            var task = m_props.GetPropAsync(RF_LOCK_PROP, PropertyTimeout, new ConvBool());
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.GetRFLockStatus);
            return task;
        }

        public Task<bool> SetRFLockStatus(bool on)
        {
            var task = m_props.GetPropAsync(RF_LOCK_PROP, PropertyTimeout, new ConvBool());
            var cmd = on ? Command.RFLockOn : Command.RFLockOff;
            m_writerThread.IssueCmdAsync((byte)cmd);
            return task;
        }

        /// <summary>
        /// Gets the decimation and therefore data rate for the device
        /// Uses GetPropAsync(...)
        /// </summary>
        /// <returns>Task to await reception</returns>
        public Task<string> GetDecimationTimeAsync()
        {
            var task = m_props.GetPropAsync<string>(DECIMATION_TIME_PROP, PropertyTimeout);
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.GetDataRate);
            return task;
        }

        /// <summary>
        /// Cycles through the decimation/data rate times
        /// </summary>
        /// <returns>Task to await reception. Contains new value after triggering</returns>
        public Task<string> CycleDecimationTimeAsync()
        {
            var task = m_props.GetPropAsync<string>(DECIMATION_TIME_PROP, PropertyTimeout);
            // Advances the device to its next data rate; the reply carries the new rate.
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.CycleDecimationTime);
            return task;
        }

        /// <summary>
        /// Queries the serial number of the device
        /// </summary>
        /// <returns>Task to await reception</returns>
        public Task<string> GetSerialNumberAsync()
        {
            var task = m_props.GetPropAsync<string>(SERIAL_NUM_PROP, PropertyTimeout);
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.GetSerialNumber);
            return task;
        }

        /// <summary>
        /// Queries the firmware of the device
        /// </summary>
        /// <returns>Task to await reception</returns>
        public Task<string> GetFirmwareVersionAsync()
        {
            var task = m_props.GetPropAsync<string>(FIRMWARE_PROP, PropertyTimeout);
            m_writerThread.IssueCmdAsync((byte)PrivateCommands.GetFirmware);
            return task;
        }

        /// <summary>
        /// Retrieve all the readings queued by the processing threads
        /// </summary>
        /// <param name="readings">List that will receive the readings</param>
        public void GetReadings(List<Reading> readings)
        {
            // Drains only the count present at entry, so readings queued meanwhile are left for
            // the next call.
            readings.Clear();
            var n = m_readings.Count;
            for (int i = 0; i < n; i++)
            {
                Reading v;
                if (m_readings.TryDequeue(out v))
                { readings.Add(v); }
            }
        }

        public IDataFilter Filter { get; set; }

        public bool ReceiveData
        {
            get { return m_monitorThread.ReceiveData; }
            set { m_monitorThread.ReceiveData = value; }
        }

            //Events -----------------------------------------------------------

        public event MessageHandler RawDataReceived;
        public event MessageHandler UnexpectedMsg;

        /// <summary>
        /// Event to register to receive thread failure events
        /// </summary>
        public event FailureHandler Failure
        {
            add { m_monitorThread.Failure += value; }
            remove { m_monitorThread.Failure -= value; }
        }

        /// <summary>
        /// Event to register to receive port initialization success event
        /// </summary>
        public event Action PortInitialized
        {
            add { m_monitorThread.PortInitialized += value; }
            remove { m_monitorThread.PortInitialized -= value; }
        }

        /// <summary>
        /// Event to register to receive port initialization failure event
        /// </summary>
        public event MessageHandler PortInitFailure
        {
            add { m_monitorThread.PortInitFailure += value; }
            remove { m_monitorThread.PortInitFailure -= value; }
        }

        //Internal Methods ---------------------------------------------------------

        private void AddNewProcThread(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                var pt = new MsgProcThread(m_monitorThread, this);
                m_procThreads.Add(pt);
            }
        }

        internal void OnRawDataReceived(string msg)
        { RawDataReceived?.Invoke(msg); }

        internal void OnUnexpectedMsg(string msg)
        { UnexpectedMsg?.Invoke(msg); }

        internal void OnStateChanged(State newState)
        {
            // The state byte is passed as a decimal string, which ConvState parses back. A state
            // change nobody asked for is reported as an unexpected "*" message.
            if (!m_props.SetAsyncProp(STATE_PROP, ((byte)newState).ToString()))
            { OnUnexpectedMsg("*" + newState); }
        }

            //Event Handlers ---------------------------------------------------------

        private void OnDataOverflow()
        { AddNewProcThread(1); }

            //IDisposable Implementation --------------------------------------------

        public void Dispose()
        {
            // Processing threads are background threads and are not stopped here.
            m_monitorThread.Dispose();
            m_writerThread.Dispose();
        }

        //Internal Nested Classes ------------------------------------------

        private class ConvState : AsyncPropertyMgr.IConvertTo<State>
        {
            public State Convert(string val)
            { return (State)byte.Parse(val); }
        }

        private class ConvBool : AsyncPropertyMgr.IConvertTo<bool>
        {
            /// <summary>
            /// Any reply other than "0" counts as true, including an empty string.
            /// </summary>
            public bool Convert(string val)
            { return val != "0"; }
        }
    }
}
