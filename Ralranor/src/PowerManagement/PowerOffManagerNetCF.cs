/*
 * Controls a native power-management driver that is opened as the device "PMX0:" and exposes
 * power-off, idle-timeout, configuration and lock-screen settings. Init waits for the device and
 * opens two named service events. It then registers with the driver for an access handle and
 * starts a worker thread that turns those events into the InactivityTimeReached and PowerOn
 * events. Each public operation takes SyncLock, requires a finished Init and hands off to a
 * private Internal method. That method opens the device, sends one DeviceIoControl whose input
 * starts with the access-handle struct, and closes the device again. Deinit undoes Init in reverse
 * order.
 */
using System;
using System.Collections;
using System.Threading;

using OpenNETCF.Diagnostics;
using Ralranor.Native;
using Ralranor.Log;

namespace Ralranor.PowerManagement
{
    /// <summary>
    /// Public calls are serialized by SyncLock. The worker thread runs outside that lock: it only
    /// reads the three wait handles it copied at start, raises the two public events, and signals
    /// the thread events. The byte-layout structs nested below build the raw buffers exchanged with
    /// the driver.
    /// </summary>
    public sealed class PowerOffManagerNetCF : IPowerOffManager, IDisposable
    {
        #region Static Consts
        /// <summary>
        /// Upper bound for Init's wait until the device can be opened. With 150 ms between failed
        /// attempts, 15 s allows roughly 15000 / 150 = 100 attempts, plus whatever time the opens
        /// themselves take.
        /// </summary>
        private static readonly TimeSpan SERVICE_WAIT_TIMEOUT = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Converted to 4000 ms for the native waits. It bounds both the start handshake in
        /// StartWorkerThreadMethode and the stop handshake in StopWorkerThreadMethode. When the
        /// stop wait runs out, the thread events stay open and the shutdown code treats the thread
        /// as still running.
        /// </summary>
        private static readonly TimeSpan THREAD_STARTING_STOPPING_TIMEOUT = TimeSpan.FromSeconds(4);
        /// <summary>
        /// Device type given as the first CTL_CODE argument for every request code below. It is a
        /// plain static field, not a const, so C# initializes it in textual order with the IOCTL
        /// fields: it must stay above them, or they would be built with a device type of 0.
        /// </summary>
        private static int POWER_MANAGER_SERVICE_PMX = 0x00008000;

        // function call codes sent to driver (PSL - layer of PMX driver)
        private static int IOCTL_PMX_ENABLE
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x802, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// The request codes differ only in their function number. METHOD_BUFFERED and
        /// FILE_ANY_ACCESS are declared further down, but as consts they are compile-time values,
        /// so the order does not matter for them.
        /// </summary>
        private static int IOCTL_PMX_DISABLE
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x803, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_SET_IDLE_TIMEOUT
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x804, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_RESET_IDLE_TIMEOUT
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x805, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// Sent by InternalPowerOff with only the access-handle struct as input and no output
        /// buffer.
        /// </summary>
        private static int IOCTL_PMX_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x806, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_DISPOSE
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x807, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_SET_CONFIGURATION
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x808, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_GET_CONFIGURATION
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x809, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_GET_PERMIT_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x80A, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_SET_PERMIT_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x80B, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_FORCE_PERMIT_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x80C, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_REGISTER_POWER_OFF_NOTIFICATION
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x80D, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_DEREGISTER_POWER_OFF_NOTIFICATION
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x80E, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// The only request whose reply supplies the access handle. Every other request in this
        /// class then carries that handle in its first 12 input bytes.
        /// </summary>
        private static int IOCTL_PMX_REGISTER_APPLICATION
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x80F, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_DEREGISTER_APPLICATION
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x810, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// The set and get device-lock codes serve both the "enabled" and the "visible" property.
        /// Which property a set request changes is chosen by the change flag in
        /// DeviceLockStateStruct.
        /// </summary>
        private static int IOCTL_PMX_SET_DEVICELOCK_STATE
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x811, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_GET_DEVICELOCK_STATE
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x812, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_SET_PERMIT_AUTO_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x813, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_GET_PERMIT_AUTO_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x814, METHOD_BUFFERED, FILE_ANY_ACCESS);
        private static int IOCTL_PMX_FORCE_PERMIT_AUTO_POWER_OFF
            = WinApi.CTL_CODE(POWER_MANAGER_SERVICE_PMX, 0x815, METHOD_BUFFERED, FILE_ANY_ACCESS);

        // used Globals
        private const string GLOBALSERVICE_INACTIVITY_EVENT_NAME = "POWER_WATCHER_EVENT_INACTIVITY";
        /// <summary>
        /// Both names are opened with OpenEvent in Init, which does not create them. If the service
        /// has not created either event yet, the handle comes back as zero and Init fails and
        /// closes whatever it did open.
        /// </summary>
        private const string GLOBALSERVICE_POWER_ON_EVENT_NAME = "POWER_WATCHER_EVENT_POWER_ON";
        /// <summary>
        /// Both are zero and feed the method and access arguments of CTL_CODE, so only the device
        /// type and function number set the codes apart.
        /// </summary>
        private const int FILE_ANY_ACCESS = 0;
        private const int METHOD_BUFFERED = 0;
        #endregion

        #region attributes
        /// <summary>
        /// Holds one PowerOffNotificationProvider per registered notification. Entries are added by
        /// RegisterPowerOffNotification, looked up and removed by DeregisterPowerOffNotification,
        /// and drained by Deinit. An ArrayList is used, so the entries are cast back on read.
        /// </summary>
        private ArrayList m_PowerOffNotificationProviderList;
        /// <summary>
        /// Created with the instance, so the SyncLock getter returns this object from the start.
        /// Every public operation, Init and Deinit lock on it.
        /// </summary>
        private object m_SyncLock = new object();

        /// <summary>
        /// Left null until set. The Logger getter then substitutes a LogNull instance, so the
        /// logging calls throughout the class never deal with a null logger.
        /// </summary>
        private ILogger m_Logger;

        // monitor thread
        private IntPtr m_ThreadStartedEvent;
        /// <summary>
        /// Together with m_ThreadStartedEvent above, these form the handshake with the worker
        /// thread. The thread sets "started" on entry and "aborted" on exit, and is told to stop
        /// through m_ThreadAbortEvent. A non-zero m_ThreadAbortEvent means the thread has not
        /// confirmed its end, and Init and Deinit check it before closing the service events.
        /// </summary>
        private IntPtr m_ThreadAbortEvent;
        private IntPtr m_ThreadAbortedEvent;

        // used events
        private IntPtr m_InactivityEvent;
        /// <summary>
        /// Opened by name in Init and waited on by the worker thread: the inactivity event at index
        /// 0, the power-on event at index 1. They are closed only once the thread has ended,
        /// because the thread holds copies of these handles.
        /// </summary>
        private IntPtr m_PowerOnEvent;

        // states
        private bool m_Init;
        /// <summary>
        /// Guards Dispose so that Deinit runs only on the first call. m_Init above turns true only
        /// after every Init step has succeeded, and back to false at the end of Deinit.
        /// </summary>
        private bool m_Disposed;

        // driver access handle
        private int m_AccessHandle;

        // internal structs
        internal struct AccessHandleStruct
        {
            // member
            private const int STRUCTURE_LENGTH = 12;
            /// <summary>
            /// Raw 12-byte image sent to the driver. dwSize is at offset 0, the access handle at 4
            /// and the process id at 8, each stored as a 4-byte int in the platform's byte order
            /// through BitConverter.
            /// </summary>
            private byte[] m_Buffer;
            /// <summary>
            /// Allocates the array on first access. Copies of the struct made before that each get
            /// their own array; copies made afterwards share the same array reference.
            /// </summary>
            public byte[] Buffer
            {
                get 
                {
                    if(m_Buffer == null)
                    {
                        m_Buffer = new byte[STRUCTURE_LENGTH];
                    }
                    return m_Buffer;
                }
            }

            // properties
            public static int StructSize
            {
                get
                {
                    return STRUCTURE_LENGTH;
                }
            }
            /// <summary>
            /// Every struct here puts its own byte length in the first four bytes, and the Internal
            /// methods set it to StructSize before sending, e.g. 12 for this one.
            /// </summary>
            public int dwSize
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 0);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, 4);
                }
            }
            /// <summary>
            /// Holds the value the driver returned at registration. CreateAccessHandleStruct fills
            /// it from m_AccessHandle for every request after that.
            /// </summary>
            public int dwAccessHandle
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 4);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 4, 4);
                }
            }
            /// <summary>
            /// Filled with the id of the calling process by CreateAccessHandleStruct and by the
            /// notification registration code.
            /// </summary>
            public int dwProcessId
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 8);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 8, 4);
                }
            }
        }

        /// <summary>
        /// An 8-byte layout: dwSize at 0, then the permit flag at 4 as a 4-byte int. It serves as
        /// input for the set request and as output buffer for the get request.
        /// </summary>
        internal struct PermitPowerOffStruct
        {
            // member
            private const int STRUCTURE_LENGTH = 8;
            private byte[] m_Buffer;
            public byte[] Buffer
            {
                get 
                {
                    if(m_Buffer == null)
                    {
                        m_Buffer = new byte[STRUCTURE_LENGTH];
                    }
                    return m_Buffer;
                }
            }

            // properties
            public static int StructSize
            {
                get
                {
                    return STRUCTURE_LENGTH;
                }
            }
            public int dwSize
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 0);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, 4);
                }
            }
            /// <summary>
            /// Written as 1 or 0. On read, any non-zero value counts as true, so a driver value of
            /// 2 or -1 also yields true.
            /// </summary>
            public bool bPermit
            {
                get
                {
                    if(BitConverter.ToInt32(Buffer, 4) != 0)
                    {
                        return true;
                    }
                    return false;
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value ? 1 : 0), 0, Buffer, 4, 4);
                }
            }
        }

        /// <summary>
        /// An 8-byte layout: dwSize at 0, the timeout at 4. It is appended after the access-handle
        /// struct for the set-idle-timeout request, giving 12 + 8 = 20 input bytes.
        /// </summary>
        internal struct TimeoutStruct
        {
            // member
            private const int STRUCTURE_LENGTH = 8;
            private byte[] m_Buffer;
            public byte[] Buffer
            {
                get 
                {
                    if(m_Buffer == null)
                    {
                        m_Buffer = new byte[STRUCTURE_LENGTH];
                    }
                    return m_Buffer;
                }
            }

            // properties
            public static int StructSize
            {
                get
                {
                    return STRUCTURE_LENGTH;
                }
            }
            public int dwSize
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 0);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, 4);
                }
            }
            /// <summary>
            /// Written unchanged from SetIdleTimeout's argument. No unit conversion happens in this
            /// class.
            /// </summary>
            public int dwTimeout
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 4);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 4, 4);
                }
            }
        }

        /// <summary>
        /// Bit flags telling the driver which fields of DeviceLockStateStruct a set request
        /// changes. The set methods below pass Enabled or Visible, never both.
        /// </summary>
        internal enum DEVICELOCK_PROPERTY_CHANGE_FLAG : int
        {
            DEVICELOCK_PROPERTY_CHANGE_FLAG_None = 0x00,
            DEVICELOCK_PROPERTY_CHANGE_FLAG_Enabled = 0x01,
            DEVICELOCK_PROPERTY_CHANGE_FLAG_Visible = 0x02,
            /// <summary>
            /// Enabled | Visible, i.e. 0x01 | 0x02 = 0x03.
            /// </summary>
            DEVICELOCK_PROPERTY_CHANGE_FLAG_All = DEVICELOCK_PROPERTY_CHANGE_FLAG_Enabled | DEVICELOCK_PROPERTY_CHANGE_FLAG_Visible
        }

        /// <summary>
        /// A 16-byte layout: dwSize at 0, the change flag at 4, bEnabled at 8 and bVisible at 12,
        /// each as a 4-byte int.
        /// </summary>
        internal struct DeviceLockStateStruct
        {
            // member
            private const int STRUCTURE_LENGTH = 16;
            private byte[] m_Buffer;
            public byte[] Buffer
            {
                get 
                {
                    if(m_Buffer == null)
                    {
                        m_Buffer = new byte[STRUCTURE_LENGTH];
                    }
                    return m_Buffer;
                }
            }

            // properties
            public static int StructSize
            {
                get
                {
                    return STRUCTURE_LENGTH;
                }
            }
            public int dwSize
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 0);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, 4);
                }
            }
            /// <summary>
            /// Stored as the enum's int value. A value read back that matches no named member is
            /// still cast to the enum without error.
            /// </summary>
            public DEVICELOCK_PROPERTY_CHANGE_FLAG enChangeState
            {
                get
                {
                    return (DEVICELOCK_PROPERTY_CHANGE_FLAG) BitConverter.ToInt32(Buffer, 4);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes((int) value), 0, Buffer, 4, 4);
                }
            }
            /// <summary>
            /// Encoded as 1 or 0, and read back as true for any non-zero int, like the other flag
            /// properties here.
            /// </summary>
            public bool bEnabled
            {
                get
                {
                    if(BitConverter.ToInt32(Buffer, 8) != 0)
                    {
                        return true;
                    }
                    return false;
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value ? 1 : 0), 0, Buffer, 8, 4);
                }
            }
            public bool bVisible
            {
                get
                {
                    if(BitConverter.ToInt32(Buffer, 12) != 0)
                    {
                        return true;
                    }
                    return false;
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value ? 1 : 0), 0, Buffer, 12, 4);
                }
            }
        }

        /// <summary>
        /// Same 8-byte shape as PermitPowerOffStruct, with dwSize at 0 and the flag at 4. It is
        /// used with the auto-power-off set and get requests.
        /// </summary>
        internal struct PermitAutoPowerOffStruct
        {
            // member
            private const int STRUCTURE_LENGTH = 8;
            private byte[] m_Buffer;
            public byte[] Buffer
            {
                get 
                {
                    if(m_Buffer == null)
                    {
                        m_Buffer = new byte[STRUCTURE_LENGTH];
                    }
                    return m_Buffer;
                }
            }

            // properties
            public static int StructSize
            {
                get
                {
                    return STRUCTURE_LENGTH;
                }
            }
            public int dwSize
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 0);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, 4);
                }
            }
            public bool bPermit
            {
                get
                {
                    if(BitConverter.ToInt32(Buffer, 4) != 0)
                    {
                        return true;
                    }
                    return false;
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value ? 1 : 0), 0, Buffer, 4, 4);
                }
            }
        }
        #endregion
        
        #region constructor
        /// <summary>
        /// Creates only the provider list. Nothing native is opened until Init, and calling any
        /// other public operation before Init returns false.
        /// </summary>
        public PowerOffManagerNetCF()
        {
            m_PowerOffNotificationProviderList = new ArrayList();
        }
        #endregion

        #region properties
        /// <summary>
        /// Reads m_Init under SyncLock. Monitor locks are reentrant, so Init, Deinit and the public
        /// operations can call this while already holding the same lock.
        /// </summary>
        public bool IsInit
        {
            get
            {
                bool init;
                lock(SyncLock)
                {
                    init = m_Init;
                }
                return init;
            }
        }

        /// <summary>
        /// A setter value of null is accepted. The next read then installs a LogNull instance, so
        /// callers can switch logging off by passing null.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                if(m_Logger == null)
                {
                    m_Logger = new LogNull();
                }
                return m_Logger;
            }
            set
            {
                m_Logger = value;
            }
        }
        #endregion
        
        #region event
        // declaration
        public event InactivityTimeReachedEventHandler InactivityTimeReached;
        /// <summary>
        /// Both events are raised on the worker thread, outside SyncLock, with the manager as
        /// sender and an empty EventArgs. A handler that calls back into this manager has to wait
        /// for SyncLock like any other caller.
        /// </summary>
        public event PowerOnEventHandler PowerOn;
        #endregion
        
        #region SyncLock
        /// <summary>
        /// Falls back to a new object only if the field is null. Since the field initializer
        /// already sets it, every caller locks on the same instance.
        /// </summary>
        private object SyncLock
        {
            get
            {
                if(m_SyncLock == null)
                {
                    m_SyncLock = new object();
                }
                return m_SyncLock;
            }
        }
        #endregion

        #region public functions
        //
        // Init
        //
        public bool Init()
        {
            // Runs four steps, each only if the previous one succeeded: wait for the device, open
            // the service events, register for an access handle, start the worker thread. A failed
            // step undoes what the earlier steps acquired, and m_Init turns true only after all
            // four. A second call while initialized logs a warning and still returns true.
            bool bResult = true;
            lock(SyncLock)
            {
                Logger.AddFormat(LogLevel.Info, "Enter Init", "PowerOffManager.Init");

                // check
                if(!IsInit)
                {
                    if(bResult)
                    {
                        // Blocks for up to SERVICE_WAIT_TIMEOUT while holding SyncLock, so other
                        // callers of this manager wait as well.
                        bResult = bResult && WaitForActiveService(SERVICE_WAIT_TIMEOUT);
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Warning, "Der benötigte Service konnte nicht in einer Zeitspanne {0} s von angesprochen werden.", "PowerOffManager.Init", SERVICE_WAIT_TIMEOUT.TotalSeconds);
                        }
                    }
                    // open event to access informations
                    if(bResult)
                    {
                        // Both events are opened before either is checked, so a failure of just
                        // one still leaves the other open; that one is then closed below.
                        m_InactivityEvent = WinApi.OpenEvent(Win32.EVENT_ALL_ACCESS, false, GLOBALSERVICE_INACTIVITY_EVENT_NAME);
                        m_PowerOnEvent = WinApi.OpenEvent(Win32.EVENT_ALL_ACCESS, false, GLOBALSERVICE_POWER_ON_EVENT_NAME);
                        // Init goes on only if both handles are non-zero. The checks below close
                        // each handle that was opened and set the field back to zero, so a later
                        // Init starts from a clean state.
                        bResult = bResult && ((m_InactivityEvent != IntPtr.Zero) && (m_PowerOnEvent != IntPtr.Zero));
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Die Abfrage der benötigten Service-Events ist gescheitert", "PowerOffManager.Init");
                            
                            if(m_InactivityEvent != IntPtr.Zero)
                            {
                                WinApi.CloseHandle(m_InactivityEvent);
                                m_InactivityEvent = IntPtr.Zero;
                            }
                            if(m_PowerOnEvent != IntPtr.Zero)
                            {
                                WinApi.CloseHandle(m_PowerOnEvent);
                                m_PowerOnEvent = IntPtr.Zero;
                            }
                        }
                    }
                    // register to get access handle
                    if(bResult)
                    {
                        int accessHandle = 0;
                        // If this fails, the event handles opened above are closed again.
                        bResult = bResult && InternalRegisterApplication(out accessHandle);
                        if(bResult)
                        {
                            // Stored only on success. From here on every request, including the
                            // deregistration on a failed thread start, carries this value.
                            m_AccessHandle = accessHandle;
                        }
                        else
                        {
                            Logger.AddFormat(LogLevel.Error, "Die native Registrierung am Event ist gescheitert.", "PowerOffManager.Init");
                            WinApi.CloseHandle(m_InactivityEvent);
                            m_InactivityEvent = IntPtr.Zero;
                            WinApi.CloseHandle(m_PowerOnEvent);
                            m_PowerOnEvent = IntPtr.Zero;
                        }
                    }
                    // start thread to poll info from service
                    if(bResult)
                    {
                        // Must come last, because the worker thread copies m_InactivityEvent and
                        // m_PowerOnEvent into its wait array when it starts. Those handles have to
                        // be valid by then.
                        bResult = bResult && StartWorkerThreadMethode();
                        if(bResult)
                        {
                            // The only place m_Init turns true. Public operations check it through
                            // IsInit before touching the driver.
                            m_Init = true;
                        }
                        else
                        {
                            // Cleans up the thread events after a failed start. If the thread did
                            // start but was slow, it is told to abort here. The registration is
                            // undone; the service events are closed once the thread has ended.
                            StopWorkerThreadMethode();
                            // Sends the deregistration with the handle stored in step three. Its
                            // result is not checked, since Init returns false either way.
                            InternalDeregisterApplication(m_AccessHandle);
                            // A zero m_ThreadAbortEvent means StopWorkerThreadMethode saw the
                            // thread end, or never had to stop one, and closed its thread events.
                            // Only then is it certain that no thread still waits on the service
                            // events.
                            if(m_ThreadAbortEvent == IntPtr.Zero)
                            {
                                WinApi.CloseHandle(m_InactivityEvent);
                                m_InactivityEvent = IntPtr.Zero;
                                WinApi.CloseHandle(m_PowerOnEvent);
                                m_PowerOnEvent = IntPtr.Zero;
                            }
                        }
                    }
                }
                else
                {
                    // A repeated Init leaves the running state as it is and still reports success,
                    // because bResult keeps its initial true.
                    Logger.AddFormat(LogLevel.Warning, "Der PowerOffManager ist bereits initialisiert.", "PowerOffManager.Init");
                }
                // The log level follows the outcome: Info on success, Warning on failure.
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave Init - Status: {0}.", "PowerOffManager.Init", bResult ? "true" : "false");
            }
            return bResult;
        }

        //
        // Deinit
        //
        public void Deinit()
        {
            // bResult reflects only the application deregistration. Failures of single
            // notifications are only logged, and the method itself returns nothing, so callers
            // cannot see the outcome.
            bool bResult = true;
            lock(SyncLock)
            {
                Logger.AddFormat(LogLevel.Info, "Enter Deinit", "PowerOffManager.Deinit");

                // check
                if(IsInit)
                {
                    // deregister all power off notification
                    Logger.AddFormat(LogLevel.Debug, "Deregister all NotificationProvider", "PowerOffManager.Deinit");
                    // Works on an array copy because DeregisterPowerOffNotification removes
                    // entries from the list. Enumerating the ArrayList itself while it changes
                    // would throw.
                    PowerOffNotificationProvider[] providers = (PowerOffNotificationProvider[]) m_PowerOffNotificationProviderList.ToArray(typeof(PowerOffNotificationProvider));
                    foreach(PowerOffNotificationProvider provider in providers)
                    {
                        // Has to run while m_Init is still true, because
                        // DeregisterPowerOffNotification checks IsInit and would otherwise refuse
                        // every provider.
                        if(!DeregisterPowerOffNotification(provider.PowerOffNotification))
                        {
                            Logger.AddFormat(LogLevel.Warning, "Die Abmeldung der PowerOffNotification {0} ist gescheitert.", "PowerOffManager.Deinit", provider.PowerOffNotification.ToString());
                        }
                    }
                    // deregister to get access handle
                    Logger.AddFormat(LogLevel.Debug, "Deregister PowerOffManager", "PowerOffManager.Deinit");
                    // Deregisters from the driver before stopping the worker thread. Until the
                    // thread stops, it can still report service events and raise the public
                    // events.
                    bResult = bResult && InternalDeregisterApplication(m_AccessHandle);
                    // stop worker thread
                    Logger.AddFormat(LogLevel.Debug, "Stop Observer Thread", "PowerOffManager.Deinit");
                    // If the thread does not confirm its end within 4 s, its three thread events
                    // are left open and m_ThreadAbortEvent stays non-zero, which the check below
                    // relies on.
                    StopWorkerThreadMethode();
                    
                    // clear; the service events stay open while the thread, which waits on
                    // them, has not confirmed its end (its thread events are then still open)
                    Logger.AddFormat(LogLevel.Debug, "Clear Resources", "PowerOffManager.Deinit");
                    // The service events are closed only when the thread has confirmed its end.
                    // Otherwise they stay open and their fields keep their values, while m_Init is
                    // still cleared.
                    bool threadEnded = (m_ThreadAbortEvent == IntPtr.Zero);
                    if(threadEnded && (m_InactivityEvent != IntPtr.Zero))
                    {
                        WinApi.CloseHandle(m_InactivityEvent);
                        m_InactivityEvent = IntPtr.Zero;
                    }
                    if(threadEnded && (m_PowerOnEvent != IntPtr.Zero))
                    {
                        WinApi.CloseHandle(m_PowerOnEvent);
                        m_PowerOnEvent = IntPtr.Zero;
                    }
                    // Cleared even when deregistration or the thread stop failed, so a later Init
                    // will try to run all of its steps again.
                    m_Init = false;
                }
                else
                {
                    Logger.AddFormat(LogLevel.Warning, "Der PowerOffManager ist bereits deinitialisiert.", "PowerOffManager.Deinit");
                }
                // With bResult false, this is the only trace that the application deregistration
                // failed.
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave Deinit - Status: {0}.", "PowerOffManager.Deinit", bResult ? "true" : "false");
            }
        }

        //
        // global functions
        //
        public bool Load(out PowerManagerConfiguration configuration)
        {
            // result
            bool bResult = true;
            // Set to null first, so every failure path, including an exception, hands back null.
            // It is replaced only after the driver call and the byte-count check have both passed.
            configuration = null;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter Load", "PowerOffManager.Load");

                    // check
                    if(bResult)
                    {
                        // Each public operation begins with this guard. Without a completed Init,
                        // m_AccessHandle holds no registered value, so the request is refused
                        // without opening the device.
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Load");
                        }
                    }

                    // load
                    if(bResult)
                    {
                        PowerManagerConfiguration temp = null;
                        // Reads into a local first, so the out parameter never gets a partly
                        // filled object.
                        bResult = bResult && InternalGetConfiguration(m_AccessHandle, out temp);
                        if(bResult)
                        {
                            configuration = temp;
                        }
                    }
                }
                catch(Exception exc)
                {
                    // Any exception, including one from the logger or the native wrappers, becomes
                    // a false result, so the caller never sees it thrown.
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.Load", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave Load - Status: {0}.", "PowerOffManager.Load", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Refuses a null configuration with false, without a specific log entry. Otherwise it
        /// sends the configuration's struct image to the driver.
        /// </summary>
        public bool Save(PowerManagerConfiguration configuration)
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter Save", "PowerOffManager.Save");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Save");
                        }
                    }

                    // save
                    bResult = bResult && (configuration != null);
                    // Runs only if the instance is initialized and the configuration is non-null,
                    // since the && stops at the first false.
                    bResult = bResult && InternalSetConfiguration(m_AccessHandle, configuration);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.Save", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave Save - Status: {0}.", "PowerOffManager.Save", bResult ? "true" : "false");
            }
            return bResult;
        }

        //
        // handle functions
        //
        public bool SetIdleTimeout(int timeout)
        {
            // result
            bool bResult = true;

            // Same pattern as the other public operations: lock, IsInit guard, one Internal call,
            // exceptions turned into false, and a closing log line that gives the status.
            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter SetIdleTimeout", "PowerOffManager.SetIdleTimeout");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.SetIdleTimeout");
                        }
                    }

                    // set
                    bResult = bResult && InternalSetIdleTimeout(m_AccessHandle, timeout);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.SetIdleTimeout", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave SetIdleTimeout - Status: {0}.", "PowerOffManager.SetIdleTimeout", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access-handle struct. The driver decides what resetting means; this
        /// method passes no timeout value.
        /// </summary>
        public bool ResetIdleTimeout()
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter ResetIdleTimeout", "PowerOffManager.ResetIdleTimeout");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.ResetIdleTimeout");
                        }
                    }

                    // reset
                    bResult = bResult && InternalResetIdleTimeout(m_AccessHandle);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.SetIdleTimeout", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave ResetIdleTimeout - Status: {0}.", "PowerOffManager.ResetIdleTimeout", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Sends the enable request with only the access-handle struct. Disable below is the same
        /// except for the request code.
        /// </summary>
        public bool Enable()
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter Enable", "PowerOffManager.Enable");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Enable");
                        }
                    }

                    // Enable
                    bResult = bResult && InternalEnable(m_AccessHandle);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.Enable", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave Enable - Status: {0}.", "PowerOffManager.Enable", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Mirrors Enable with the disable request code. Both return false when the device cannot
        /// be opened or DeviceIoControl reports failure.
        /// </summary>
        public bool Disable()
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter Disable", "PowerOffManager.Disable");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.Disable");
                        }
                    }

                    // Disable
                    bResult = bResult && InternalDisable(m_AccessHandle);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.Disable", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave Disable - Status: {0}.", "PowerOffManager.Disable", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Sends the permit flag as 1 or 0 behind the access-handle struct, 20 input bytes in
        /// total.
        /// </summary>
        public bool PermitPowerOff(bool permit)
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter PermitPowerOff", "PowerOffManager.PermitPowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermitPowerOff");
                        }
                    }

                    // PermitPowerOff
                    bResult = bResult && InternalPermitPowerOff(m_AccessHandle, permit);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.PermitPowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave PermitPowerOff - Status: {0}.", "PowerOffManager.PermitPowerOff", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access-handle struct with the force-permit code. Unlike PermitPowerOff it
        /// takes no flag.
        /// </summary>
        public bool ForcePermitPowerOff()
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter ForcePermitPowerOff", "PowerOffManager.ForcePermitPowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.ForcePermitPowerOff");
                        }
                    }

                    // ForcePermitPowerOff
                    bResult = bResult && InternalForcePermitPowerOff(m_AccessHandle);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.ForcePermitPowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave ForcePermitPowerOff - Status: {0}.", "PowerOffManager.ForcePermitPowerOff", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// On any failure the out value stays false, so callers must check the return value before
        /// trusting "permitted".
        /// </summary>
        public bool PermittedPowerOff(out bool permitted)
        {
            // result
            bool bResult = true;
            permitted = false;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter PermittedPowerOff", "PowerOffManager.PermittedPowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermittedPowerOff");
                        }
                    }

                    // PermittedPowerOff
                    bResult = bResult && InternalPermittedPowerOff(m_AccessHandle, out permitted);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.PermittedPowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave PermittedPowerOff - Status: {0}.", "PowerOffManager.PermittedPowerOff", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Returns nothing. A failed power-off request shows up only in the log at Warning level,
        /// and the caller cannot detect it.
        /// </summary>
        public void PowerOff()
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter PowerOff", "PowerOffManager.PowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PowerOff");
                        }
                    }

                    // PowerOff
                    bResult = bResult && InternalPowerOff(m_AccessHandle);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.PowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave PowerOff - Status: {0}.", "PowerOffManager.PowerOff", bResult ? "true" : "false");
            }
            // The empty return just ends the method; the outcome stays in bResult, which only the
            // log line above uses.
            return;
        }

        //
        // PowerOffNotification
        //
        public bool RegisterPowerOffNotification(IPowerOffNotification notification, TimeSpan handlePowerOffTime)
        {
            // result
            bool bResult = true;
            // The provider built here serves two purposes: a lookup key for the duplicate check,
            // and, if that check passes, the instance that is registered and stored.
            PowerOffNotificationProvider provider = null;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter RegisterPowerOffNotification", "PowerOffManager.RegisterPowerOffNotification");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.RegisterPowerOffNotification");
                        }
                    }
                    // check if notification already registered
                    if(bResult)
                    {
                        // A null notification fails the call without a dedicated log entry, and no
                        // provider is created.
                        bResult = bResult && (notification != null);
                        if(bResult)
                        {
                            // Wraps the notification so the list can be searched. Whether two
                            // registrations count as the same depends on the equality of
                            // PowerOffNotificationProvider.
                            provider = new PowerOffNotificationProvider(notification);
                        }
                        // Refuses a notification that already has a stored provider, so the driver
                        // never receives a second registration for it.
                        bResult = bResult && !m_PowerOffNotificationProviderList.Contains(provider);
                    }
                    // internal register
                    if(bResult)
                    {
                        // On success, the driver's reply replaces provider.NativeNotification.
                        // That reply is what the provider's event name and the later
                        // deregistration are based on.
                        bResult = bResult && InternalRegisterPowerOffNotification(m_AccessHandle, provider, handlePowerOffTime);
                        if(bResult)
                        {
                            // Logged at Trace only after the native registration has updated the
                            // provider, so the name shown is the one taken from the driver's
                            // reply.
                            Logger.AddFormat(LogLevel.Trace, "Native EventName: {0}", "PowerOffManager.RegisterPowerOffNotification", provider.PowerDownHandledNotificationEventName);
                        }
                        else
                        {
                            Logger.AddFormat(LogLevel.Error, "Die Registrierung  am Service ist gescheitert.", "PowerOffManager.RegisterPowerOffNotification");
                        }
                    }
                    // start provider thread
                    if(bResult)
                    {
                        // Starts the provider's own notification handling only after the driver
                        // has accepted the registration.
                        bResult = bResult && provider.StartPowerOffNotification();
                        // Added even when the start failed, because the rollback below finds the
                        // provider through the list and would return false without the entry.
                        m_PowerOffNotificationProviderList.Add(provider);
                        // deregister if start notification failed
                        if(!bResult)
                        {
                            // Undoes the native registration, then stops, removes and disposes the
                            // provider. bResult stays false, so the caller sees the failure.
                            DeregisterPowerOffNotification(provider.PowerOffNotification);
                        }
                    }
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.RegisterPowerOffNotification", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave RegisterPowerOffNotification - Status: {0}.", "PowerOffManager.RegisterPowerOffNotification", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Finds the stored provider that matches the notification, deregisters it from the driver,
        /// then stops it, removes it from the list and disposes it. If the native step fails, the
        /// provider stays registered and listed.
        /// </summary>
        public bool DeregisterPowerOffNotification(IPowerOffNotification notification)
        {
            // result
            bool bResult = true;
            PowerOffNotificationProvider provider = null;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter DeregisterApplication", "PowerOffManager.DeregisterPowerOffNotification");

                    // check if notification already registered
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.DeregisterPowerOffNotification");
                        }
                    }
                    if(bResult)
                    {
                        bResult = bResult && (notification != null);
                        if(bResult)
                        {
                            // A temporary provider used only as a search key. It is replaced by
                            // the stored instance below and never started.
                            provider = new PowerOffNotificationProvider(notification);
                        }
                    }
                    if(bResult)
                    {
                        int index = -1;
                        // IndexOf uses the provider's equality, as in the duplicate check during
                        // registration. -1 means the notification is not registered, and the call
                        // fails.
                        bResult = bResult && ((index = m_PowerOffNotificationProviderList.IndexOf(provider)) != -1);
                        if(bResult)
                        {
                            // Switches to the stored instance, because only it holds the
                            // NativeNotification from the driver's registration reply.
                            provider = (PowerOffNotificationProvider) m_PowerOffNotificationProviderList[index];
                        }
                    }
                    // internal deregister
                    if(bResult)
                    {
                        // The driver request carries the stored provider's native struct, so
                        // deregistration identifies the same registration the driver returned
                        // earlier.
                        bResult = bResult && InternalDeregisterPowerOffNotification(m_AccessHandle, provider);
                    }
                    // clear ressources
                    if(bResult)
                    {
                        // Stops first, then removes the provider from the list, then disposes it,
                        // so a provider is never disposed while still running or still listed.
                        provider.StopPowerOffNotification();
                        m_PowerOffNotificationProviderList.Remove(provider);
                        provider.Dispose();
                    }
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.DeregisterPowerOffNotification", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave DeregisterPowerOffNotification - Status: {0}.", "PowerOffManager.DeregisterPowerOffNotification", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Changes only the lock screen's "enabled" property. The visible state is left to
        /// SetDeviceLockScreenVisible.
        /// </summary>
        public bool EnableDeviceLockScreen(bool enable)
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter EnableDeviceLockScreen", "PowerOffManager.EnableDeviceLockScreen");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.EnableDeviceLockScreen");
                        }
                    }

                    // EnableDeviceLockScreen
                    bResult = bResult && InternalEnableLockScreen(m_AccessHandle, enable);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.EnableDeviceLockScreen", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave EnableDeviceLockScreen - Status: {0}.", "PowerOffManager.EnableDeviceLockScreen", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Queries the whole device-lock state and returns only the enabled field; enabled stays
        /// false if any step fails.
        /// </summary>
        public bool DeviceLockScreenEnabled(out bool enabled)
        {
            // result
            bool bResult = true;
            enabled = false;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter DeviceLockScreenEnabled", "PowerOffManager.DeviceLockScreenEnabled");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.DeviceLockScreenEnabled");
                        }
                    }

                    // DeviceLockScreenEnabled
                    bResult = bResult && InternalLockScreenEnabled(m_AccessHandle, out enabled);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.DeviceLockScreenEnabled", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave DeviceLockScreenEnabled - Status: {0}.", "PowerOffManager.DeviceLockScreenEnabled", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Changes only the lock screen's "visible" property, through the same set request that
        /// EnableDeviceLockScreen uses.
        /// </summary>
        public bool SetDeviceLockScreenVisible(bool visible)
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter SetDeviceLockScreenVisible", "PowerOffManager.SetDeviceLockScreenVisible");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.SetDeviceLockScreenVisible");
                        }
                    }

                    // SetDeviceLockScreenVisible
                    bResult = bResult && InternalSetLockScreenVisible(m_AccessHandle, visible);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.SetDeviceLockScreenVisible", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave SetDeviceLockVisible - Status: {0}.", "PowerOffManager.SetDeviceLockScreenVisible", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Uses the same get request as DeviceLockScreenEnabled but returns the visible field.
        /// </summary>
        public bool DeviceLockScreenVisible(out bool visible)
        {
            // result
            bool bResult = true;
            visible = false;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter DeviceLockScreenVisible", "PowerOffManager.DeviceLockScreenVisible");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.DeviceLockScreenVisible");
                        }
                    }

                    // DeviceLockScreenVisible
                    bResult = bResult && InternalLockScreenVisible(m_AccessHandle, out visible);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.DeviceLockScreenVisible", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave DeviceLockScreenEnabled - Status: {0}.", "PowerOffManager.DeviceLockScreenVisible", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Sends the auto-power-off flag as 1 or 0 behind the access-handle struct, 20 input bytes
        /// in total.
        /// </summary>
        public bool PermitAutoPowerOff(bool enable)
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter PermitAutoPowerOff", "PowerOffManager.PermitAutoPowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermitAutoPowerOff");
                        }
                    }

                    // PermitAutoPowerOff
                    bResult = bResult && InternalPermitAutoPowerOff(m_AccessHandle, enable);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.PermitAutoPowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave PermitAutoPowerOff - Status: {0}.", "PowerOffManager.PermitAutoPowerOff", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Reads the auto-power-off permission; the out value stays false unless the driver call
        /// and the size check both succeed.
        /// </summary>
        public bool PermittedAutoPowerOff(out bool enabled)
        {
            // result
            bool bResult = true;
            enabled = false;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter PermittedAutoPowerOff", "PowerOffManager.PermittedAutoPowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.PermittedAutoPowerOff");
                        }
                    }

                    // PermittedAutoPowerOff
                    bResult = bResult && InternalPermittedAutoPowerOff(m_AccessHandle, out enabled);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.PermittedAutoPowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave PermittedAutoPowerOff - Status: {0}.", "PowerOffManager.PermittedAutoPowerOff", bResult ? "true" : "false");
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access-handle struct with the force-permit-auto-power-off code.
        /// </summary>
        public bool ForcePermitAutoPowerOff()
        {
            // result
            bool bResult = true;

            lock(SyncLock)
            {
                try
                {
                    Logger.AddFormat(LogLevel.Info, "Enter ForcePermitAutoPowerOff", "PowerOffManager.ForcePermitAutoPowerOff");

                    // check
                    if(bResult)
                    {
                        bResult = bResult && IsInit;
                        if(!bResult)
                        {
                            Logger.AddFormat(LogLevel.Error, "Der PowerOffManager ist noch nicht initialisiert.", "PowerOffManager.ForcePermitAutoPowerOff");
                        }
                    }

                    // ForcePermitAutoPowerOff
                    bResult = bResult && InternalForcePermitAutoPowerOff(m_AccessHandle);
                }
                catch(Exception exc)
                {
                    bResult = false;
                    Logger.AddFormat(LogLevel.Warning, "Die unerwartete Ausnahme <{0}> wurde ausgelöst.", "PowerOffManager.ForcePermitAutoPowerOff", exc.Message);
                }
                Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave ForcePermitAutoPowerOff - Status: {0}.", "PowerOffManager.ForcePermitAutoPowerOff", bResult ? "true" : "false");
            }
            return bResult;
        }
        #endregion

        #region private functions
        //
        // internal functions
        //
        private bool WaitForActiveService(TimeSpan timeout)
        {
            // Becomes true only after the device has been opened once with a valid handle. That
            // handle is closed right away; this method only probes.
            bool result = false;
            // Deadline in wall-clock time. The loop runs while the remaining time is positive, so
            // a zero timeout makes no attempt and returns false.
            DateTime waitTimeout = DateTime.Now.Add(timeout);

            // Example with 15 s: a device that becomes openable after 2 s is found on an attempt
            // within about 150 ms of that point, and the loop then exits with true.
            while(!result && ((waitTimeout - DateTime.Now) > TimeSpan.Zero))
            {
                // Opens with no access rights and no sharing, only to check that the device is
                // there.
                int handle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
                // Both -1 and 0 count as failure, because the wrapper returns the handle as an
                // int.
                if((handle != -1) && (handle != 0))
                {
                    result = true;
                    // Closes the probe handle immediately. Each later request opens the device
                    // again on its own.
                    WinApi.CloseHandle(new IntPtr(handle));
                }
                else
                {
                    // Pauses 150 ms between failed attempts, so the device is not opened in a
                    // tight loop.
                    Thread.Sleep(150);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the device, sends the register request with a 12-byte access struct holding handle
        /// 0 and this process id, and reads a 12-byte reply. The handle is taken from offset 4 of
        /// the reply only if the driver wrote exactly 12 bytes.
        /// </summary>
        private bool InternalRegisterApplication(out int accessHandle)
        {
            bool bResult = true;
            // Starts at 0. That value is sent as the handle in the registration request and is
            // returned unchanged on any failure.
            accessHandle = 0;

            // Each Internal method opens and closes the device per call. The handle from this open
            // is local; m_AccessHandle is what ties the calls together.
            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                // A separate output struct, so the driver's reply does not overwrite the request
                // buffer.
                AccessHandleStruct resultEvent = new AccessHandleStruct();

                // get 
                int iNumberOfReadBytes = 0;
                // DeviceIoControl reports success with a non-zero result. Input and output are
                // both 12 bytes here.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_REGISTER_APPLICATION, inputEvent.Buffer, AccessHandleStruct.StructSize, resultEvent.Buffer, AccessHandleStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    // A reply shorter or longer than 12 bytes is treated as failure, even when
                    // DeviceIoControl reported success.
                    bResult = bResult && (iNumberOfReadBytes == AccessHandleStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalRegisterApplication");
                    }
                }
                if(bResult)
                {
                    // Read from bytes 4 to 7 of the reply buffer.
                    accessHandle = resultEvent.dwAccessHandle;
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                // A device that cannot be opened is reported as failure without logging. The
                // caller logs its own error.
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends the stored handle with the deregister code and no output buffer. It returns
        /// whether DeviceIoControl succeeded, after closing the device either way.
        /// </summary>
        private bool InternalDeregisterApplication(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                
                // get 
                int iNumberOfReadBytes = 0;
                // The output buffer is null with length 0, so any value written to
                // iNumberOfReadBytes is ignored.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_DEREGISTER_APPLICATION, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));
                
                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends the access struct followed by the provider's native notification struct, with
        /// size, process id and timeout filled in. The driver's reply of the same size then
        /// replaces the provider's struct.
        /// </summary>
        private bool InternalRegisterPowerOffNotification(int accessHandle, PowerOffNotificationProvider provider, TimeSpan handlePowerOffTime)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                // Reads the provider's current notification struct and fills the size, process id
                // and timeout fields below before sending.
                PowerOffNotificationProvider.PowerOffNotificationStruct inputNotification = provider.NativeNotification;
                // The notification struct's size field is set here to its StructSize, like the
                // other structs sent to the driver.
                inputNotification.dwSize = PowerOffNotificationProvider.PowerOffNotificationStruct.StructSize;
                inputNotification.dwProcessId = Process.GetCurrentProcessID();
                // Converts the time span to whole milliseconds; e.g. 2.5 s becomes 2500, and
                // fractions of a millisecond are cut off by the int cast.
                inputNotification.dwTimeout = (int) handlePowerOffTime.TotalMilliseconds;

                PowerOffNotificationProvider.PowerOffNotificationStruct resultNotification = new PowerOffNotificationProvider.PowerOffNotificationStruct();

                // get 
                int iNumberOfReadBytes = 0;
                // The input length is 12 plus the notification struct's size, matching the two
                // buffers joined by ArrayEx.Concat in that order.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_REGISTER_POWER_OFF_NOTIFICATION, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + PowerOffNotificationProvider.PowerOffNotificationStruct.StructSize, resultNotification.Buffer, PowerOffNotificationProvider.PowerOffNotificationStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    // The reply must fill the whole notification struct, otherwise the provider
                    // keeps its previous native data and the call fails.
                    bResult = bResult && (iNumberOfReadBytes == PowerOffNotificationProvider.PowerOffNotificationStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalRegisterPowerOffNotification");
                    }
                }
                if(bResult)
                {
                    // Assigns the driver's reply back to the provider, so later deregistration and
                    // the logged event name use the driver's values.
                    provider.NativeNotification = resultNotification;
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends the provider's stored native notification behind the access struct, with size and
        /// process id filled in again, and no output buffer.
        /// </summary>
        private bool InternalDeregisterPowerOffNotification(int accessHandle, PowerOffNotificationProvider provider)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                PowerOffNotificationProvider.PowerOffNotificationStruct inputNotification = provider.NativeNotification;
                inputNotification.dwSize = PowerOffNotificationProvider.PowerOffNotificationStruct.StructSize;
                inputNotification.dwProcessId = Process.GetCurrentProcessID();

                // get 
                int iNumberOfReadBytes = 0;
                // Success depends only on DeviceIoControl's result, since nothing comes back to
                // check.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_DEREGISTER_POWER_OFF_NOTIFICATION, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + PowerOffNotificationProvider.PowerOffNotificationStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Builds a 12-byte access struct plus an 8-byte permit struct and sends the 20 bytes with
        /// the set-permit code.
        /// </summary>
        private bool InternalPermitPowerOff(int accessHandle, bool permit)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                // A new struct has a zeroed buffer, so any field left unset is sent as 0.
                PermitPowerOffStruct inputNotification = new PermitPowerOffStruct();
                inputNotification.dwSize = PermitPowerOffStruct.StructSize;
                inputNotification.bPermit = permit;

                // get 
                int iNumberOfReadBytes = 0;
                // The input length 12 + 8 = 20 matches the two joined buffers.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_SET_PERMIT_POWER_OFF, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + PermitPowerOffStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct and reads an 8-byte permit struct back. The flag is taken
        /// from offset 4 of the reply.
        /// </summary>
        private bool InternalPermittedPowerOff(int accessHandle, out bool permitted)
        {
            bool bResult = true;
            permitted = false;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                PermitPowerOffStruct resultNotification = new PermitPowerOffStruct();
                // The size field is set in the output buffer before the call, so the driver
                // receives a buffer whose first field already states its length.
                resultNotification.dwSize = PermitPowerOffStruct.StructSize;

                // get 
                int iNumberOfReadBytes = 0;
                // Input is 12 bytes, output 8 bytes. Both lengths come from the structs'
                // StructSize constants.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_GET_PERMIT_POWER_OFF, inputEvent.Buffer, AccessHandleStruct.StructSize, resultNotification.Buffer, PermitPowerOffStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    bResult = bResult && (iNumberOfReadBytes == PermitPowerOffStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalPermittedPowerOff");
                    }
                }
                if(bResult)
                {
                    // Assigned only after the byte-count check has passed, so a short reply leaves
                    // permitted at false.
                    permitted = resultNotification.bPermit;
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct with the force-permit-power-off code and expects no reply.
        /// </summary>
        private bool InternalForcePermitPowerOff(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_FORCE_PERMIT_POWER_OFF, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct with the power-off code and closes the device afterwards,
        /// whatever the result.
        /// </summary>
        private bool InternalPowerOff(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_POWER_OFF, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Appends an 8-byte timeout struct to the access struct and sends 20 bytes with the
        /// set-idle-timeout code.
        /// </summary>
        private bool InternalSetIdleTimeout(int accessHandle, int timeout)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                TimeoutStruct inputNotification = new TimeoutStruct();
                inputNotification.dwSize = TimeoutStruct.StructSize;
                // The caller's value is copied as-is. Negative or zero values are not checked here
                // and reach the driver unchanged.
                inputNotification.dwTimeout = timeout;

                // get 
                int iNumberOfReadBytes = 0;
                // No output buffer. The result depends only on whether DeviceIoControl reported
                // success.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_SET_IDLE_TIMEOUT, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + TimeoutStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct with the reset-idle-timeout code.
        /// </summary>
        private bool InternalResetIdleTimeout(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_RESET_IDLE_TIMEOUT, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends the access struct and reads back a configuration struct of exactly its StructSize.
        /// Only then is a new PowerManagerConfiguration built from it.
        /// </summary>
        private bool InternalGetConfiguration(int accessHandle, out PowerManagerConfiguration configuration)
        {
            bool bResult = true;
            configuration = null;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                // A fresh struct is used as the output buffer. Its size field is set before the
                // call, like the other get requests.
                PowerManagerConfiguration.PowerManagerConfigurationStruct resultNotification = new PowerManagerConfiguration.PowerManagerConfigurationStruct();
                resultNotification.dwSize = PowerManagerConfiguration.PowerManagerConfigurationStruct.StructSize;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_GET_CONFIGURATION, inputEvent.Buffer, AccessHandleStruct.StructSize, resultNotification.Buffer, PowerManagerConfiguration.PowerManagerConfigurationStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    bResult = bResult && (iNumberOfReadBytes == PowerManagerConfiguration.PowerManagerConfigurationStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalGetConfiguration");
                    }
                }
                if(bResult)
                {
                    // Built only after the size check has passed. On failure the out parameter
                    // stays null.
                    configuration = new PowerManagerConfiguration();
                    configuration.SetConfiguration(resultNotification);
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Takes the configuration's struct image, resets its size field and sends it behind the
        /// access struct; the driver returns nothing.
        /// </summary>
        private bool InternalSetConfiguration(int accessHandle, PowerManagerConfiguration configuration)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                // The struct comes from the configuration object. Its size field is overwritten
                // below so the driver always sees the expected length.
                PowerManagerConfiguration.PowerManagerConfigurationStruct inputNotification = configuration.GetConfiguration();
                inputNotification.dwSize = PowerManagerConfiguration.PowerManagerConfigurationStruct.StructSize;

                // get 
                int iNumberOfReadBytes = 0;
                // The input length is 12 plus the configuration struct's size, matching the joined
                // buffers.
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_SET_CONFIGURATION, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + PowerManagerConfiguration.PowerManagerConfigurationStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct with the enable code.
        /// </summary>
        private bool InternalEnable(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_ENABLE, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct with the disable code.
        /// </summary>
        private bool InternalDisable(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_DISABLE, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends a device-lock struct whose change flag marks only the enabled field, so the
        /// bVisible value of 0 in the same buffer is not marked as a change.
        /// </summary>
        private bool InternalEnableLockScreen(int accessHandle, bool enable)
        {
            // result
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                DeviceLockStateStruct inputNotification = new DeviceLockStateStruct();
                inputNotification.dwSize = DeviceLockStateStruct.StructSize;
                // Flag 0x01 selects the enabled property; InternalSetLockScreenVisible uses 0x02
                // for visibility.
                inputNotification.enChangeState = DEVICELOCK_PROPERTY_CHANGE_FLAG.DEVICELOCK_PROPERTY_CHANGE_FLAG_Enabled;
                inputNotification.bEnabled = enable;
                // Set explicitly to 0 for the unselected property, so all 16 bytes of the request
                // are defined.
                inputNotification.bVisible = false;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_SET_DEVICELOCK_STATE, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + DeviceLockStateStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Reads the 16-byte device-lock state and returns bEnabled from offset 8, after checking
        /// that the driver wrote all 16 bytes.
        /// </summary>
        private bool InternalLockScreenEnabled(int accessHandle, out bool enabled)
        {
            // result
            bool bResult = true;
            enabled = false;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                DeviceLockStateStruct resultNotification = new DeviceLockStateStruct();
                resultNotification.dwSize = DeviceLockStateStruct.StructSize;
                // Clears both flags in the output buffer before the call, so the buffer starts in
                // a known state.
                resultNotification.bEnabled = false;
                resultNotification.bVisible = false;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_GET_DEVICELOCK_STATE, inputEvent.Buffer, AccessHandleStruct.StructSize, resultNotification.Buffer, DeviceLockStateStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    bResult = bResult && (iNumberOfReadBytes == DeviceLockStateStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalLockScreenEnabled");
                    }
                }
                if(bResult)
                {
                    enabled = resultNotification.bEnabled;
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends a device-lock struct whose change flag marks only the visible field, with bEnabled
        /// set to 0.
        /// </summary>
        private bool InternalSetLockScreenVisible(int accessHandle, bool visible)
        {
            // result
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                DeviceLockStateStruct inputNotification = new DeviceLockStateStruct();
                inputNotification.dwSize = DeviceLockStateStruct.StructSize;
                // Flag 0x02 selects the visible property.
                inputNotification.enChangeState = DEVICELOCK_PROPERTY_CHANGE_FLAG.DEVICELOCK_PROPERTY_CHANGE_FLAG_Visible;
                inputNotification.bEnabled = false;
                inputNotification.bVisible = visible;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_SET_DEVICELOCK_STATE, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + DeviceLockStateStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Same get request as InternalLockScreenEnabled, returning bVisible from offset 12
        /// instead.
        /// </summary>
        private bool InternalLockScreenVisible(int accessHandle, out bool visible)
        {
            // result
            bool bResult = true;
            visible = false;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                DeviceLockStateStruct resultNotification = new DeviceLockStateStruct();
                resultNotification.dwSize = DeviceLockStateStruct.StructSize;
                resultNotification.bEnabled = false;
                resultNotification.bVisible = false;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_GET_DEVICELOCK_STATE, inputEvent.Buffer, AccessHandleStruct.StructSize, resultNotification.Buffer, DeviceLockStateStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    bResult = bResult && (iNumberOfReadBytes == DeviceLockStateStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalLockScreenVisible");
                    }
                }
                if(bResult)
                {
                    // Assigned only after the 16-byte size check has passed; otherwise visible
                    // stays false.
                    visible = resultNotification.bVisible;
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Appends an 8-byte auto-power-off permit struct to the access struct, 20 bytes in total,
        /// and sends them with no output buffer.
        /// </summary>
        private bool InternalPermitAutoPowerOff(int accessHandle, bool permit)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                PermitAutoPowerOffStruct inputNotification = new PermitAutoPowerOffStruct();
                inputNotification.dwSize = PermitAutoPowerOffStruct.StructSize;
                inputNotification.bPermit = permit;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_SET_PERMIT_AUTO_POWER_OFF, ArrayEx.Concat(inputEvent.Buffer, inputNotification.Buffer), AccessHandleStruct.StructSize + PermitAutoPowerOffStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Reads an 8-byte auto-power-off permit struct after sending the access struct, and checks
        /// that exactly 8 bytes came back.
        /// </summary>
        private bool InternalPermittedAutoPowerOff(int accessHandle, out bool permitted)
        {
            bool bResult = true;
            permitted = false;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);
                PermitAutoPowerOffStruct resultNotification = new PermitAutoPowerOffStruct();
                resultNotification.dwSize = PermitAutoPowerOffStruct.StructSize;
                // Preset to 0 so the buffer starts in a known state before the driver writes its
                // reply.
                resultNotification.bPermit = false;

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_GET_PERMIT_AUTO_POWER_OFF, inputEvent.Buffer, AccessHandleStruct.StructSize, resultNotification.Buffer, PermitAutoPowerOffStruct.StructSize, ref iNumberOfReadBytes, IntPtr.Zero));
                if(bResult)
                {
                    bResult = bResult && (iNumberOfReadBytes == PermitAutoPowerOffStruct.StructSize);
                    if(!bResult)
                    {
                        Logger.AddFormat(LogLevel.Error, "Unerwartete Größe vom Ausgabe-Buffer.", "PowerOffManager.InternalPermittedAutoPowerOff");
                    }
                }
                if(bResult)
                {
                    permitted = resultNotification.bPermit;
                }

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Sends only the access struct with the force-permit-auto-power-off code.
        /// </summary>
        private bool InternalForcePermitAutoPowerOff(int accessHandle)
        {
            bool bResult = true;

            int pmxHandle = WinApi.CreateFile("PMX0:", WinApi.DesiredAccess.NONE, WinApi.ShareModes.NONE, IntPtr.Zero, WinApi.CreationDisposition.OPEN_EXISTING, 0x00000000, 0);
            if((pmxHandle != -1) && (pmxHandle != 0))
            {
                IntPtr handle = new IntPtr(pmxHandle);

                // input and output buffer complient
                AccessHandleStruct inputEvent = CreateAccessHandleStruct(accessHandle);

                // get 
                int iNumberOfReadBytes = 0;
                bResult = bResult && (0 != WinApi.DeviceIoControl(handle, IOCTL_PMX_FORCE_PERMIT_AUTO_POWER_OFF, inputEvent.Buffer, AccessHandleStruct.StructSize, null, 0, ref iNumberOfReadBytes, IntPtr.Zero));

                // close handle
                WinApi.CloseHandle(handle);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Builds the 12-byte header every request starts with: size 12, the given access handle,
        /// and the current process id.
        /// </summary>
        private AccessHandleStruct CreateAccessHandleStruct(int accessHandle)
        {
            AccessHandleStruct inputEvent = new AccessHandleStruct();
            inputEvent.dwSize = AccessHandleStruct.StructSize;
            inputEvent.dwAccessHandle = accessHandle;
            // The process id is filled in again on every call, not cached.
            inputEvent.dwProcessId = Process.GetCurrentProcessID();
            return inputEvent;
        }

        //
        // worker thread
        //
        private bool StartWorkerThreadMethode()
        {
            // result
            bool bResult = true;

            // Creates the three thread events, starts the thread and waits up to 4 s for either
            // "started" or "aborted". Only "started" counts as success.
            Logger.AddFormat(LogLevel.Info, "Enter StartWorkerThreadMethode.", "PowerOffManager.StartWorkerThreadMethode");

            // create events
            m_ThreadStartedEvent = WinApi.CreateEvent(false, false, null);
            // The fields are overwritten on each call. StopWorkerThreadMethode closes them only
            // after the thread confirms its end.
            m_ThreadAbortEvent = WinApi.CreateEvent(false, false, null);
            m_ThreadAbortedEvent = WinApi.CreateEvent(false, false, null);
            
            // events to waithandle
            IntPtr[] eventWaitHandles = new IntPtr[] { m_ThreadStartedEvent, m_ThreadAbortedEvent };
            
            // thread start
            Thread workerThread = new Thread(WorkerThreadMethode);
            // No reference to the thread is kept. It can be stopped only by signaling
            // m_ThreadAbortEvent.
            workerThread.Start();

            // wait until thread aborted or started
            int waitResult = WinApi.WaitForMultipleObjects(eventWaitHandles, false, (int) THREAD_STARTING_STOPPING_TIMEOUT.TotalMilliseconds);
            // With bWaitAll false, the wait returns WAIT_OBJECT_0 plus the index of the signaled
            // handle. Index 0 is "started"; index 1 ("aborted") or a timeout means failure.
            if(waitResult == Win32.WAIT_OBJECT_0)
            {
                Logger.AddFormat(LogLevel.Info, "Thread gestartet.", "PowerOffManager.StartWorkerThreadMethode");
            }
            else
            {
                // On failure the events stay open and m_ThreadAbortEvent stays set, so the
                // caller's StopWorkerThreadMethode can still tell a late-starting thread to end.
                Logger.AddFormat(LogLevel.Error, "Das Starten vom Thread ist gescheitert.", "PowerOffManager.StartWorkerThreadMethode");
                bResult = false;
            }
            Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave StartWorkerThreadMethode - Status: {0}.", "PowerOffManager.StartWorkerThreadMethode", bResult ? "true" : "false");
            
            return bResult;
        }

        /// <summary>
        /// Does nothing when m_ThreadAbortEvent is zero. Otherwise it signals abort, waits up to 4
        /// s for "aborted", and closes the three thread events only if that wait succeeded.
        /// </summary>
        private void StopWorkerThreadMethode()
        {
            Logger.AddFormat(LogLevel.Info, "Enter StopWorkerThreadMethode", "PowerOffManager.StopWorkerThreadMethode");
            
            // result
            bool bResult = (m_ThreadAbortEvent == IntPtr.Zero);
            
            // stop thread if running
            if(!bResult)
            {
                // signal abort thread
                WinApi.SetEvent(m_ThreadAbortEvent);

                // wait until thread aborted
                switch(WinApi.WaitForSingleObject(m_ThreadAbortedEvent, (int) THREAD_STARTING_STOPPING_TIMEOUT.TotalMilliseconds))
                {
                    // The thread has confirmed its end, so its handles can be closed and
                    // m_ThreadAbortEvent set back to zero.
                    case Win32.WAIT_OBJECT_0:
                        Logger.AddFormat(LogLevel.Debug, "Thread zur Überwachung vom Service beendet", "PowerOffManager.Deinit");
                        bResult = true;
                        break;
                    // After 4 s without confirmation, the handles stay open. m_ThreadAbortEvent
                    // then stays non-zero, which keeps Init and Deinit from closing the service
                    // events.
                    case Win32.WAIT_TIMEOUT:
                        Logger.AddFormat(LogLevel.Error, "Der Thread zur Überwachung vom Service konnte nicht beendet werden", "PowerOffManager.Deinit");
                        bResult = false;
                        break;
                    // Any other wait result is handled like a timeout: the handles are kept and
                    // the thread counts as running.
                    default:
                        Logger.AddFormat(LogLevel.Error, "Das Beenden vom Thread zur Überwachung vom Service ist gescheitert", "PowerOffManager.Deinit");
                        bResult = false;
                        break;
                }

                // close handles
                if(bResult)
                {
                    // Each handle is closed and its field zeroed on its own, so a zero field is
                    // never passed to CloseHandle.
                    if(m_ThreadStartedEvent != IntPtr.Zero)
                    {
                        WinApi.CloseHandle(m_ThreadStartedEvent);
                        m_ThreadStartedEvent = IntPtr.Zero;
                    }
                    if(m_ThreadAbortEvent != IntPtr.Zero)
                    {
                        WinApi.CloseHandle(m_ThreadAbortEvent);
                        m_ThreadAbortEvent = IntPtr.Zero;
                    }
                    if(m_ThreadAbortedEvent != IntPtr.Zero)
                    {
                        WinApi.CloseHandle(m_ThreadAbortedEvent);
                        m_ThreadAbortedEvent = IntPtr.Zero;
                    }
                }
            }
            Logger.AddFormat(bResult ? LogLevel.Info : LogLevel.Warning, "Leave StopWorkerThreadMethode - Status: {0}.", "PowerOffManager.StopWorkerThreadMethode", bResult ? "true" : "false");
        }

        /// <summary>
        /// Signals "started", then waits without a timeout on the inactivity, power-on and abort
        /// events until abort is signaled, and finally signals "aborted". Handlers run on this
        /// thread and must not throw, because the loop has no catch.
        /// </summary>
        private void WorkerThreadMethode()
        {
            // state
            bool bEndWorkerThread = false;
            
            // start worker
            Logger.AddFormat(LogLevel.Info, "WorkerThreadMethode started", "PowerOffManager.WorkerThreadMethode");
            
            // signal thread started
            WinApi.SetEvent(m_ThreadStartedEvent);

            // events to check
            IntPtr[] eventWaitHandles = new IntPtr[] { m_InactivityEvent, m_PowerOnEvent, m_ThreadAbortEvent };

            // loop
            while(!bEndWorkerThread)
            {
                // If several handles are signaled, WaitForMultipleObjects reports the lowest
                // index. A pending inactivity or power-on signal is therefore handled before
                // abort.
                switch(WinApi.WaitForMultipleObjects(eventWaitHandles, false, Win32.INFINITE))
                {
                    // Index 0 is the inactivity event, so the array order above decides which
                    // public event each case raises.
                    case Win32.WAIT_OBJECT_0:
                        Logger.AddFormat(LogLevel.Info, "Inactivity Time Reached", "PowerOffManager.WorkerThreadMethode");
                        // Reset before raising the event, so a signal that arrives while handlers
                        // run starts a new loop pass. If the event is manual-reset, the loop would
                        // otherwise return at once, over and over.
                        WinApi.ResetEvent(m_InactivityEvent);
                        // The delegate is read once, so an unsubscribe on another thread cannot
                        // empty it between the check and the call.
                        InactivityTimeReachedEventHandler inactivityTimeReached = InactivityTimeReached;
                        if(inactivityTimeReached != null)
                        {
                            inactivityTimeReached(this, new EventArgs());
                        }
                        break;
                    // Index 1 is the power-on event. It is handled like index 0: reset the event,
                    // copy the delegate, call it if not null.
                    case Win32.WAIT_OBJECT_0 + 1:
                        Logger.AddFormat(LogLevel.Info, "Device PowerOn reached", "PowerOffManager.WorkerThreadMethode");
                        WinApi.ResetEvent(m_PowerOnEvent);
                        PowerOnEventHandler powerOn = PowerOn;
                        if(powerOn != null)
                        {
                            powerOn(this, new EventArgs());
                        }
                        break;
                    // Index 2 is the abort event signaled by StopWorkerThreadMethode. It ends the
                    // loop after this pass.
                    case Win32.WAIT_OBJECT_0 + 2:
                        Logger.AddFormat(LogLevel.Info, "Close WorkerThread", "PowerOffManager.WorkerThreadMethode");
                        // The reset lets the abort event be reused without showing a stale signal.
                        WinApi.ResetEvent(m_ThreadAbortEvent);
                        bEndWorkerThread = true;
                        break;
                    // Covers failed or abandoned waits. The loop keeps waiting, so this thread
                    // ends only through the abort event.
                    default:
                        Logger.AddFormat(LogLevel.Warning, "Unknown Notification", "PowerOffManager.WorkerThreadMethode");
                        break;
                }
            }

            // signal thread aborted
            WinApi.SetEvent(m_ThreadAbortedEvent);
        }
        #endregion

        #region IDiposable
        /// <summary>
        /// Runs Deinit only when called with disposing true and only the first time; m_Disposed
        /// turns true either way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!m_Disposed)
            {
                if(disposing)
                {
                    // Deinit itself checks IsInit, so disposing a manager that was never
                    // initialized only logs a warning.
                    Deinit();
                }
                // Set after Deinit returns, so an exception from Deinit leaves the object not
                // disposed, and a later Dispose runs Deinit again.
                m_Disposed = true;
            }
        }
        /// <summary>
        /// Public entry that releases the driver registration, the worker thread and the native
        /// handles through Deinit.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalization work is left for this instance.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
