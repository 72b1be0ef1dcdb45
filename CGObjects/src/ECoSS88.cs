/*
 * Tracks one S88 feedback module on the central unit and turns its 16-bit state into per-port
 * blink notifications. The constructor subscribes to the CGCom object-info event and queues
 * requests for ports and state. ECoSS88_OnObjectInfo filters incoming replies and events by this
 * module's ID and updates the control flag, port count and state. Each changed state bit is
 * stamped in SetNewState, which wakes a low-priority worker thread. The worker toggles the port's
 * display flag at the blink interval until the blink time runs out, then suspends itself until the
 * next change. Dispose releases control, stops the worker and unsubscribes.
 */
using System;
using System.Collections;

using System.Threading;

using CalbeDor;
using CalbeDor.TCP;

namespace CGObjects
{
    /// <summary>
    /// Ein S88-Rückmeldemodul
    /// </summary>
    public class ECoSS88 : IDisposable
    {
        public delegate void OnPortsChangedEvent();
        public delegate void OnStateChangedEvent(int id, int stateOld, int stateNew);
        /// <summary>
        /// Raised from the worker thread with the port index and the on/off value to show for that
        /// port while it blinks or settles.
        /// </summary>
        public delegate void OnStateChangedExEvent(int id, int port, bool state);

        private const int WAIT_OBJECT_0 = 0;
        private const int WAIT_TIMEOUT = 258;

        /// <summary>
        /// One slot per bit of the 16-bit state, indexed by port. DateTime.MinValue means the port
        /// has no pending blink; any other value is when its bit last changed.
        /// </summary>
        private DateTime[] m_StateChangedTime = new DateTime[16];
        /// <summary>
        /// Time of the port's last blink toggle. A change resets it to MinValue, so the first
        /// toggle comes on the worker's next pass.
        /// </summary>
        private DateTime[] m_StateSwitchedTime = new DateTime[16];
        /// <summary>
        /// Current blink display value per port, flipped on each toggle and sent through
        /// OnStateChangedEx.
        /// </summary>
        private bool[] m_StateEx = new bool[16];

        private int m_ID;
        private String m_Description;
        private int m_Ports;
        private int m_State;
        private CalbeDor.CGCom m_ECoSCom;
        private bool m_HasControl;

        /// <summary>
        /// The worker reads m_BlinkDauer as seconds through TimeSpan.FromSeconds and
        /// m_BlinkFrequenz as milliseconds through TimeSpan.FromMilliseconds.
        /// </summary>
        private int m_BlinkDauer;
        private int m_BlinkFrequenz;

        /// <summary>
        /// Erstellt einen neuen Rückmelder
        /// </summary>
        /// <param name="id">Eindeutige ID des Rückmelders</param>
        /// <param name="ecosCom">Referenz auf das ECoS-Com-Objekt</param>
        /// <param name="blinkDauer">Wie lange der blinkende Port blinkt (sek)</param>
        /// <param name="blinkFrequenz">Blinkfrequenz in Millisekunden</param>
        public ECoSS88(int id, CalbeDor.CGCom ecosCom, int blinkDauer, int blinkFrequenz)
        {
            for (int i = 0; i < m_StateChangedTime.Length; i++)
            {
                m_StateEx[i] = false;
                m_StateChangedTime[i] = DateTime.MinValue;
                m_StateSwitchedTime[i] = DateTime.MinValue;
            }

            m_ID = id;
            m_ECoSCom = ecosCom;

            m_BlinkDauer = blinkDauer;
            m_BlinkFrequenz = blinkFrequenz;

            m_HasControl = false;
            m_Description = "S88-Modul";

            // The handler is attached before the requests below are queued, so their answers reach
            // it.
            m_ECoSCom.OnObjectInfo += new CGCom.OnObjectInfoEvent(ECoSS88_OnObjectInfo);

            // Ports and State stay 0 until the answers to these requests arrive through
            // ECoSS88_OnObjectInfo.
            m_ECoSCom.AddRequest(ID, "request", "view");
            m_ECoSCom.AddRequest(ID, "get", "ports");
            m_ECoSCom.AddRequest(ID, "get", "state");
            // The worker starts at once. On its first pass it finds no pending port and suspends
            // itself until SetNewState resumes it.
            StartWorkerThread();
        }


        /// <summary>
        /// Übergibt Änderungen des Moduls an diese Klasse
        /// </summary>
        /// <param name="obj">Die Änderung enthaltendes Objekt</param>
        private void ECoSS88_OnObjectInfo(object obj)
        {
            ArrayList responses;
            int id;
            string strValue;
            bool queryingObjects = false;

            // The type is compared exactly, so only these two message classes are handled and any
            // other object is ignored.
            if (obj.GetType() == typeof(TcpMessageReply))
            {
                TcpMessageReply reply = (TcpMessageReply)obj;
                responses = reply.Responses;

                if (reply.Command == "queryObjects")
                {
                    queryingObjects = true;
                }
                id = reply.ID;
            }
            else if (obj.GetType() == typeof(TcpMessageEvent))
            {
                TcpMessageEvent evt = (TcpMessageEvent)obj;
                responses = evt.Responses;
                id = evt.ID;
            }
            else
            {
                return;
            }

            if (id != m_ID)
            {
                return;
            }

            // A queryObjects reply that carries this module's ID still changes nothing here.
            if (queryingObjects)
            {
                return;
            }

            bool fireOnPortsChanged = false;

            // Commands are matched by substring, so one response can enter several of the branches
            // below, in the order control, ports, state, msg.
            foreach (TcpMessageResponse res in responses)
            {
                // 1. Control-Info für das Objekt
                if (res.Command.IndexOf("control") > -1)
                {
                    m_HasControl = true;
                }

                // 5. Ports-Info für das Element
                if (res.Command.IndexOf("ports") > -1)
                {
                    fireOnPortsChanged = true;

                    strValue = res.Data;
                    if (strValue != null)
                    {
                        // int.Parse throws on non-numeric text, and the exception leaves this
                        // handler.
                        m_Ports = int.Parse(strValue);
                    }
                }

                // 6. State-Info für das Element
                if (res.Command.IndexOf("state") > -1)
                {
                    strValue = res.Data;
                    if (strValue != null)
                    {
                        int oldState = State;
                        // m_State is written before SetNewState runs, so the worker already sees
                        // the new bits when it is resumed. If Ports is still 0 at this point,
                        // SetNewState tracks no port, but OnStateChanged still fires.
                        m_State = HexStringToNumber(strValue);
                        if (m_State != oldState)
                        {
                            SetNewState(m_State, oldState);
                            if (OnStateChanged != null)
                            {
                                OnStateChanged(id, oldState, m_State);
                            }
                        }
                    }
                }


                // 7. Msg-Info für das Element
                if (res.Command.IndexOf("msg") > -1)
                {
                    strValue = res.Data;
                    if (strValue != null)
                    {
                        // Only these two exact texts change the control flag. Any other msg value
                        // is ignored.
                        if (strValue == "CONTROL_LOST")
                        {
                            m_HasControl = false;
                        }
                        if (strValue == "CONTROL")
                        {
                            m_HasControl = true;
                        }
                    }
                }
            }

            // Fired once per message after all responses are read, even when the port count is
            // unchanged.
            if (fireOnPortsChanged)
            {
                if (OnPortsChanged != null)
                {
                    OnPortsChanged();
                }
            }
        }

        /// <summary>
        /// Eindeutige ID des Moduls
        /// </summary>
        public int ID
        {
            get
            {
                return m_ID;
            }
        }

        /// <summary>
        /// Beschreibung des Moduls
        /// </summary>
        public String Description
        {
            get
            {
                return m_Description;
            }
        }

        /// <summary>
        /// Anzahl der ports dieses Moduls
        /// </summary>
        public int Ports
        {
            get
            {
                return m_Ports;
            }
        }

        /// <summary>
        /// Status dieses Moduls (16 Bit)
        /// </summary>
        public int State
        {
            get
            {
                return m_State;
            }
            set
            {
                // Only the request is queued and m_State stays as it was. The new value comes back
                // as a state response. Example: value 5 is sent as "state[0x0005]". The cast to
                // short keeps only the low 16 bits, so 0x1FFFF is sent as 0xFFFF.
                m_ECoSCom.AddRequest(ID, "set", String.Format("state[0x{0}]", Int16ToHexString((short)value)));
            }
        }

        /// <summary>
        /// Flag, das besagt ob die Kontrolle über dieses Element übernommen wurde
        /// </summary>
        public bool HasControl
        {
            get
            {
                return m_HasControl;
            }

            set
            {
                // The setter leaves m_HasControl unchanged. It is changed only by control or msg
                // responses in ECoSS88_OnObjectInfo, so reading the property right after setting
                // it still returns the old value.
                if (m_HasControl != value)
                {
                    if (value)
                    {
                        m_ECoSCom.AddRequest(ID, "request", "control", "force");
                    }
                    else
                    {
                        m_ECoSCom.AddRequest(ID, "release", "control");
                    }
                }
            }
        }

        /// <summary>
        /// Konvertiert einen Hexadezimalstring in eine Zahl
        /// </summary>
        /// <param name="hex">Der zu konvertierende Hexstring</param>
        /// <returns>Die Zahl</returns>
        private int HexStringToNumber(string hex)
        {
            int res = 0;

            // Upper-casing allows both "0x" and "0X" and lower-case digits. Text without an X
            // gives 0.
            hex = hex.ToUpper();

            if (hex.IndexOf('X') == -1)
            {
                return 0;
            }

            // Only the text after the first X is read. It is left-padded to at least four digits,
            // and longer text keeps all its digits. Example: "0x1a" becomes "001A", which gives
            // 1*16 + 10 = 26.
            hex = hex.Substring(hex.IndexOf('X') + 1);
            hex = hex.PadLeft(4, '0');

            foreach (char c in hex)
            {
                switch (c)
                {
                    case '0': res = res * 16 + 0; break;
                    case '1': res = res * 16 + 1; break;
                    case '2': res = res * 16 + 2; break;
                    case '3': res = res * 16 + 3; break;
                    case '4': res = res * 16 + 4; break;
                    case '5': res = res * 16 + 5; break;
                    case '6': res = res * 16 + 6; break;
                    case '7': res = res * 16 + 7; break;
                    case '8': res = res * 16 + 8; break;
                    case '9': res = res * 16 + 9; break;
                    case 'A': res = res * 16 + 10; break;
                    case 'B': res = res * 16 + 11; break;
                    case 'C': res = res * 16 + 12; break;
                    case 'D': res = res * 16 + 13; break;
                    case 'E': res = res * 16 + 14; break;
                    case 'F': res = res * 16 + 15; break;
                    // A character that is not a hex digit counts as digit 0 but still shifts the
                    // result one place.
                    default: res = res * 16 + 0; break;
                }
            }

            return res;
        }


        private static char[] m_HexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        /// <summary>
        /// Builds exactly four upper-case hex digits from the high nibble down. Each shift is
        /// masked to 0x0F, so negative values work too: -1 gives "FFFF" and 300 gives "012C".
        /// </summary>
        private string Int16ToHexString(short number)
        {
            string hex = "";

            hex += m_HexChars[(number >> 12) & 0x0F];
            hex += m_HexChars[(number >> 8) & 0x0F];
            hex += m_HexChars[(number >> 4) & 0x0F];
            hex += m_HexChars[(number >> 0) & 0x0F];

            return hex;
        }

        /// <summary>
        /// Informiert dieses Objekt über einen neuen Status
        /// </summary>
        /// <param name="state">Der aktuelle Status</param>
        /// <param name="stateOld">Der vorherige Status</param>
        private bool SetNewState(int state, int stateOld)
        {
            bool changed = false;
            // Only bits 0 to Ports-1 are compared. Example: old 0b0101 and new 0b0110 differ in
            // bits 0 and 1, so both ports get a new change time and a reset blink state.
            for (int i = 0; i < Ports; i++)
            {
                if (((state >> i) & 0x01) != ((stateOld >> i) & 0x01))
                {
                    changed = true;
                    m_StateEx[i] = false;
                    m_StateSwitchedTime[i] = DateTime.MinValue;
                    m_StateChangedTime[i] = DateTime.Now;
                }
            }
            if (changed)
            {
                ResumeWorkerThread();
            }
            // The result is true whether or not a bit changed.
            return true;
        }

        /// <summary>
        /// Wird aufgerufen wenn sich die Anzahl der Ports geändert hat
        /// </summary>
        public event OnPortsChangedEvent OnPortsChanged;

        /// <summary>
        /// Wird aufgerufen wenn sich der Status dieses Geräts geändert hat
        /// </summary>
        public event OnStateChangedEvent OnStateChanged;

        /// <summary>
        /// Wird für das Blinken der Ports aufgerufen
        /// </summary>
        public event OnStateChangedExEvent OnStateChangedEx;


        /// <summary>
        /// Beschreibung, Nummer und Anzahl der Ports des Moduls
        /// </summary>
        public override string ToString()
        {
            if (m_Description != null)
            {
                // Shows the description, the ID minus 99 and the port count. Example: ID 100 with
                // 16 ports gives "S88-Modul 1 (16)".
                return String.Format("{0} {1} ({2})", m_Description, m_ID - 99, m_Ports);
            }
            else 
                return "";
        }


        #region IDisposable Member

        public void Dispose()
        {
            if (m_ECoSCom != null)
            {
                // Control is released only if it is currently held. The release is only queued.
                if (HasControl)
                {
                    HasControl = false;
                }

                StopWorkerThread();

                // Removing a new delegate works because delegates compare equal when they have the
                // same target and method.
                m_ECoSCom.OnObjectInfo -= new CGCom.OnObjectInfoEvent(ECoSS88_OnObjectInfo);
            }
        }

        #endregion


        #region Worker-Thread

        /// <summary>
        /// Worker state shared between the calling thread and WorkerThreadMethod. The IntPtr fields
        /// hold the event handles returned by WinApi.CreateEvent.
        /// </summary>
        private bool m_WorkerThreadStarted;
        private bool m_WorkerThreadSuspended;
        private Thread m_WorkerThread;
        private IntPtr m_WorkerThreadStartedEvent;
        private IntPtr m_WorkerThreadAbortedEvent;
        private IntPtr m_WorkerThreadShutdownEvent;
        private IntPtr m_WorkerThreadResumeEvent;
        private IntPtr m_WorkerThreadSuspendedEvent;

        private Thread WorkerThread
        {
            get { return m_WorkerThread; }
            set { m_WorkerThread = value; }
        }

        private IntPtr WorkerThreadStartedEvent
        {
            get { return m_WorkerThreadStartedEvent; }
            set { m_WorkerThreadStartedEvent = value; }
        }

        private IntPtr WorkerThreadAbortedEvent
        {
            get { return m_WorkerThreadAbortedEvent; }
            set { m_WorkerThreadAbortedEvent = value; }
        }

        private IntPtr WorkerThreadSuspendedEvent
        {
            get { return m_WorkerThreadSuspendedEvent; }
            set { m_WorkerThreadSuspendedEvent = value; }
        }

        private IntPtr WorkerThreadShutdownEvent
        {
            get { return m_WorkerThreadShutdownEvent; }
            set { m_WorkerThreadShutdownEvent = value; }
        }

        private IntPtr WorkerThreadResumeEvent
        {
            get { return m_WorkerThreadResumeEvent; }
            set { m_WorkerThreadResumeEvent = value; }
        }

        private bool WorkerThreadSuspended
        {
            get { return m_WorkerThreadSuspended; }
            set { m_WorkerThreadSuspended = value; }
        }

        private bool WorkerThreadStarted
        {
            get { return m_WorkerThreadStarted; }
            set { m_WorkerThreadStarted = value; }
        }

        /// <summary>
        /// Needs WinApi.CreateEvent to return usable handles. A second call does not start a second
        /// thread; it only resumes the running one.
        /// </summary>
        private void StartWorkerThread()
        {
            if (!WorkerThreadStarted)
            {
                // Events erstellen
                WorkerThreadStartedEvent = WinApi.CreateEvent(true, false, null);
                WorkerThreadAbortedEvent = WinApi.CreateEvent(true, false, null);
                WorkerThreadShutdownEvent = WinApi.CreateEvent(false, false, null);
                WorkerThreadResumeEvent = WinApi.CreateEvent(false, false, null);
                WorkerThreadSuspendedEvent = WinApi.CreateEvent(false, false, null);

                WorkerThread = new Thread(new ThreadStart(WorkerThreadMethod));
                WorkerThread.Priority = ThreadPriority.Lowest;

                WorkerThread.Start();

                // Blocks without a timeout until the worker has signalled that it is running. The
                // flag is set true only if the wait succeeded.
                WorkerThreadStarted = (WinApi.WaitForSingleObject(WorkerThreadStartedEvent, -1) == WAIT_OBJECT_0);

                // The started event is used only once, so it is closed right after the wait.
                WinApi.CloseHandle(WorkerThreadStartedEvent);
            }
            else
            {
                ResumeWorkerThread();
            }
        }

        private void StopWorkerThread()
        {
            if (WorkerThreadStarted)
            {
                // Shutdown is signalled before resume. A suspended worker then wakes, returns to
                // the top of its loop and sees the shutdown event.
                WinApi.SetEvent(WorkerThreadShutdownEvent);

                // Falls der Thread pausiert, ihn aufwecken
                WinApi.SetEvent(WorkerThreadResumeEvent);

                // Warten bis der Thread beendet wurde
                while (WinApi.WaitForMultipleObjects(new IntPtr[] { WorkerThreadAbortedEvent }, false, -1) == WAIT_OBJECT_0 + 1)
                {
                    Thread.Sleep(0);
                }

                // Events nach Verwendung schließen
                WinApi.CloseHandle(WorkerThreadAbortedEvent);
                // The other handles are closed only after the worker has set the aborted event,
                // its last use of them.
                WinApi.CloseHandle(WorkerThreadShutdownEvent);
                WinApi.CloseHandle(WorkerThreadResumeEvent);
                WinApi.CloseHandle(WorkerThreadSuspendedEvent);

                WorkerThreadStarted = false;
            }
        }

        private void SuspendWorkerThread()
        {
            if (WorkerThreadStarted && !WorkerThreadSuspended)
            {
                // The resume event is not reset: a resume given after the worker's last check
                // wakes it again at once.
                WorkerThreadSuspended = true;
            }
        }

        private void ResumeWorkerThread()
        {
            // Resume signals whenever the thread is started, also while the worker is still
            // between its check and its suspend.
            if (WorkerThreadStarted)
            {
                WorkerThreadSuspended = false;
                WinApi.SetEvent(WorkerThreadResumeEvent);
            }
        }

        /// <summary>
        /// A timeout of 0 makes each shutdown check a poll that does not block. Pacing comes from
        /// the 1 ms sleep.
        /// </summary>
        private void WorkerThreadMethod()
        {
            int timeout = 0;
            try
            {
                WinApi.SetEvent(WorkerThreadStartedEvent);

                bool throwing = false;

                while (!throwing)
                {
                    try
                    {
                        // Any result other than WAIT_TIMEOUT, meaning shutdown was signalled or
                        // the wait failed, ends the loop.
                        if (WinApi.WaitForSingleObject(WorkerThreadShutdownEvent, timeout) != WAIT_TIMEOUT)
                        {
                            break;
                        }
                        else
                        {
                            if (!m_WorkerThreadSuspended)
                            {
                                Thread.Sleep(1);

                                // The flag is checked again after the sleep, so a suspend set
                                // during the sleep skips the scan.
                                if (!m_WorkerThreadSuspended)
                                {
                                    bool maycontinue = false;
                                    // Example with m_BlinkDauer 5 and m_BlinkFrequenz 500: when a
                                    // port's bit turns on, it toggles on the next pass and then
                                    // about every 500 ms. After 5 seconds it is sent a steady true
                                    // and its slot is cleared.
                                    for (int i = 0; i < Ports; i++)
                                    {
                                        if (m_StateChangedTime[i] != DateTime.MinValue)
                                        {
                                            if (m_StateChangedTime[i] != DateTime.MinValue)
                                            {
                                                // Any port with a pending change keeps the worker
                                                // running for another pass.
                                                maycontinue = true;
                                            }

                                            if (((State >> i) & 0x01) == 1)
                                            {
                                                DateTime dt = DateTime.Now;

                                                if (dt.Subtract(m_StateChangedTime[i]) > TimeSpan.FromSeconds(m_BlinkDauer))
                                                {
                                                    if (OnStateChangedEx != null)
                                                    {
                                                        OnStateChangedEx(m_ID, i, true);
                                                    }
                                                    m_StateChangedTime[i] = DateTime.MinValue;
                                                }
                                                else if (DateTime.Now.Subtract(m_StateSwitchedTime[i]) > TimeSpan.FromMilliseconds(m_BlinkFrequenz))
                                                {
                                                    // The toggle time is stamped before the event is
                                                    // raised, so the next toggle is measured from here.
                                                    m_StateSwitchedTime[i] = DateTime.Now;
                                                    m_StateEx[i] = !m_StateEx[i];
                                                    if (OnStateChangedEx != null)
                                                    {
                                                        OnStateChangedEx(m_ID, i, m_StateEx[i]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A bit that turned off does not blink. It is
                                                // cleared and sent false on the first pass that sees
                                                // it.
                                                m_StateChangedTime[i] = DateTime.MinValue;
                                                if (OnStateChangedEx != null)
                                                {
                                                    OnStateChangedEx(m_ID, i, false);
                                                }
                                            }
                                        }
                                    }

                                    // With no pending port left, the worker marks itself
                                    // suspended. The next pass then takes the blocking branch
                                    // below.
                                    if (!maycontinue)
                                    {
                                        SuspendWorkerThread();
                                    }
                                }
                            }
                            else
                            {
                                // Signals that the worker is suspended, then waits without a
                                // timeout for ResumeWorkerThread or StopWorkerThread.
                                WinApi.SetEvent(WorkerThreadSuspendedEvent);
                                WinApi.WaitForSingleObject(WorkerThreadResumeEvent, -1);
                                m_WorkerThreadSuspended = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in a pass, including one raised by an OnStateChangedEx
                        // handler, ends the loop instead of retrying.
                        throwing = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Always runs, so StopWorkerThread's wait on the aborted event returns even after
                // an exception.
                WinApi.SetEvent(WorkerThreadAbortedEvent);
                m_WorkerThreadStarted = false;
            }
        }


        #endregion
    }
}
