using System;
using System.IO.Ports;
using System.Threading;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Runtime.Remoting.Messaging;


namespace MagComm
{
    /// <summary>
    /// Reads device lines on a dedicated background thread into m_collection and raises overflow,
    /// failure and port start-up events.
    /// </summary>
    internal class PortMonitorThread : IDisposable
    {
        private volatile bool m_receive = true;
        private Thread m_thread;
        private SerialPort m_port;
        internal volatile BlockingCollection<string> m_collection = new BlockingCollection<string>();
        private SynchronizationContext m_sync;
        private string m_portName;
        /// <summary>
        /// Minimum spacing between two DataOverflow events, so a sustained flood raises about one
        /// event per second.
        /// </summary>
        private static readonly TimeSpan LOSS_CAP = new TimeSpan(0, 0, 1);      //1 second
        /// <summary>
        /// Queue length above which data counts as arriving faster than it is consumed; for
        /// example, 1001 queued lines with the last event over a second ago raises DataOverflow.
        /// </summary>
        private const int DATA_OVERFLOW = 1000;
        private const int STD_BAUD_RATE = 115200;

        /// <summary>
        /// Event called at most once per LOSS_CAP when data arrives faster than it can be consumed. Invoked
        /// asynchronously.
        /// </summary>
        public event Action DataOverflow;
        /// <summary>
        /// Event called on the synchronization context that the PortMonitorThread was created on if an exception is thrown
        /// while monitoring/reading data
        /// </summary>
        public event FailureHandler Failure;      //called on the synchronization context that the PortMonitorThread was created on

        /// <summary>
        /// Event called on the synchronization context that the PortMonitorThread was created on if the serialport
        /// successfully opens communication with the device
        /// </summary>
        public event Action PortInitialized;
        /// <summary>
        /// Event called on the synchronization context that the PortMonitorThread was created on if the serialport
        /// fails to open communication with the device
        /// </summary>
        public event MessageHandler PortInitFailure;

        public PortMonitorThread(string portName)
        {
            // Captured here so the Post-based events run on the creating thread; without one, as
            // on a plain worker thread, they run on the thread pool.
            m_sync = SynchronizationContext.Current ?? new SynchronizationContext();
            m_port = CreatePort(m_portName = portName);

            m_port.ErrorReceived += Port_ErrorReceived;
            // Created but not started; Initialize or Start must run it, and only one of them may,
            // since a thread starts only once.
            m_thread = new Thread(Worker) { IsBackground = true, Priority = ThreadPriority.Highest, Name = "Port Reader" };
        }

        private void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // After a line error the buffered bytes are dropped, so the next ReadLine
            // resynchronises on a fresh line.
            m_port.DiscardInBuffer();  
        }

        private void OnFailure(Exception ex)
        {
            // Copied to a local so a handler removed between the check and the Post cannot cause a
            // null invoke.
            var failure = Failure;
            if (failure != null)
                m_sync.Post(o => failure(ex), null);        //call event on synchronization context thread
        }

        private void OnPortInitialized()
        {
            m_sync.Post(o => PortInitialized?.Invoke(), null);
        }

        private void OnPortInitFailure(string msg)
        {
            m_sync.Post(o => PortInitFailure?.Invoke(msg), null);
        }

        private static SerialPort CreatePort(string name) => new SerialPort(name) { BaudRate = STD_BAUD_RATE, NewLine = "\r\n" };

        protected virtual void OnDataOverflow()
        {
            // BeginInvoke runs the handlers on a pool thread so the reader never waits on them;
            // delegate BeginInvoke works on .NET Framework only, and takes one handler at a time.
            foreach (Action handler in DataOverflow?.GetInvocationList() ?? new Delegate[0])
                handler.BeginInvoke(EndDataOverflowEvent, null);
        }

        private void Worker()
        {
            // Starting from now means no overflow event can fire within the first second of
            // reading.
            DateTime overflowEvented = DateTime.Now;
            // Dispose may null m_port while the open is still awaited or a read has just failed.
            var port = m_port;

            // Polls for up to 5 seconds (50 x 100 ms) while Initialize opens the port on another
            // thread.
            for (int i = 0; !port.IsOpen && i < 50; i++)      //wait for serial port to initialize, up to 5 seconds, should fail if the port cannot be opened/initialized
                Thread.Sleep(100);

            // A port that never opened ends the thread quietly; PortInitFailure reports the cause
            // from the Open call.
            if (!port.IsOpen)
                return;
            OnPortInitialized();


            for (;;)
            {
                try
                {
                    string val = m_port.ReadLine();

                    // With ReceiveData off, lines are still read so the device buffer keeps
                    // draining, but they are dropped.
                    if (!m_receive)
                        continue;

                    m_collection.Add(val);
                    //the 'decimation time' of the device is programmable down to about 250us, at that rate the device will generate
                    //a significant amount of data, and we'll only be able to consume about 1/3 of it - thread context switching alone later
                    //killing us as well. limit to at most ensuring an overflow event every 'LOSS_CAP' amount of time.
                    if (m_collection.Count > DATA_OVERFLOW && DateTime.Now > (overflowEvented + LOSS_CAP))
                    {
                        OnDataOverflow();
                        overflowEvented = DateTime.Now;
                    }
                }
                catch (TimeoutException) { }
                catch (InvalidOperationException)
                {
                    // ReadLine throws InvalidOperationException once ExitThread closes the port,
                    // which ends the loop.
                    if (!port.IsOpen)
                        break;
                }
                catch (NullReferenceException)
                {
                    // Dispose nulls m_port, so dereferencing it here ends the loop.
                    break;
                }
                catch (Exception ex)
                {
                    OnFailure(ex);
                }
            }
        }
        
        private void EndDataOverflowEvent(IAsyncResult iar)
        {
            // Recovers the delegate that was begun so EndInvoke can be called and any handler
            // exception observed and swallowed.
            var handler = (Action)((AsyncResult)iar).AsyncDelegate;
            try
            {
                handler.EndInvoke(iar);
            }
            catch
            {
            }
        }

        public Task Initialize()
        {
            // The reader starts before Open so it is already polling IsOpen when the port comes
            // up.
            m_thread.Start();
            return Task.Run(() =>
            {
                try
                {
                    m_port.Open();
                }
                catch (Exception ex)
                {
                    OnPortInitFailure(ex.Message);
                }
            });
        }

        public void ExitThread()
        {
            // IsCompleted acts as a guard so repeated calls, such as Dispose after ExitAndWait,
            // close the port only once.
            if (!m_collection.IsCompleted)
            {
                m_receive = false;              //immediately stop queueing data to process/consume
                // Closing the port is what stops the blocking ReadLine; dropping only m_receive
                // would leave the thread waiting for data.
                m_port.Close();                 //cancel the readline opertaion currently being performed
                m_collection.CompleteAdding();  //after this, the thread will exit once all the collected data is consumed
            }
        }

        public void ExitAndWait()
        {
            ExitThread();
            m_thread.Join();
        }

        public void Start()
        {
            if (m_thread.ThreadState == ThreadState.Unstarted)
            {
                // The constructor has already attached this handler, so after Start it runs twice
                // per error.
                m_port.ErrorReceived += Port_ErrorReceived;
                m_thread.Start();
            }
            else
                throw new InvalidOperationException("Thread can only be started once");
        }

        public string PortName => m_portName;
        public SerialPort Port => m_port;
        public bool ReceiveData
        {
            get
            {
                return m_receive;
            }
            set
            {
                m_receive = value;
            }
        }
        public SynchronizationContext Sync => m_sync;

        public void Dispose()
        {
            ExitThread();
            // Exchange makes a second Dispose see null and skip disposing the port again.
            var port = Interlocked.Exchange(ref m_port, null);
            port?.Dispose();
        }
    }
}
