/*
 * Opens two named service events and a third, per-client event whose name comes from the
 * NativeNotification buffer. A worker thread waits for the power-down event, runs the wrapped
 * IPowerOffNotification's HandlePowerOff, then signals the per-client event.
 * StartPowerOffNotification opens all three events before it starts the worker, and waits for the
 * worker to report that it is running. StopPowerOffNotification signals an abort event and waits
 * for the worker to confirm before it closes any handle. Start, Stop and IsStarted serialize on
 * SyncLock, while the worker reads the same handle fields without taking it.
 */
using System;
using System.Text;
using System.Threading;
using Ralranor.Native;

namespace Ralranor.PowerManagement
{
  internal class PowerOffNotificationProvider : IDisposable
  {
    #region Attributes
    /// <summary>
    /// These events are opened with OpenEvent, never created here, so Start fails unless another
    /// process already created events with these names.
    /// </summary>
    private const string GLOBALSERVICE_INACTIVITY_EVENT_NAME = "POWER_WATCHER_EVENT_INACTIVITY";
    private const string GLOBALSERVICE_POWER_DOWN_EVENT_NAME = "POWER_WATCHER_EVENT_POWER_DOWN";
    /// <summary>
    /// Limit for the worker's start confirmation in milliseconds (2000). Stop waits at least this
    /// long for the worker to exit, or longer if the buffer's dwTimeout is larger.
    /// </summary>
    private static readonly TimeSpan THREAD_STARTING_STOPPING_TIMEOUT = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan DEFAULT_HANDLE_POWER_OFF_TIMEOUT = TimeSpan.FromSeconds(5);

    private IPowerOffNotification m_PowerOffNotification;
    private Ralranor.Log.ILogger m_Logger;

    /// <summary>
    /// Created fresh on every successful Start path and closed only after the worker confirmed its
    /// exit. Stop treats a zero ThreadAbortEvent as "no worker to stop".
    /// </summary>
    private IntPtr m_ThreadStartedEvent;
    private IntPtr m_ThreadAbortEvent;
    private IntPtr m_ThreadAbortedEvent;
    /// <summary>
    /// The service events, opened in Start. A zero value means the event is not open.
    /// </summary>
    private IntPtr m_PowerDownEvent;
    private IntPtr m_PowerDownHandledNotificationEvent;
    private IntPtr m_InactivityEvent;

    private TimeSpan m_HandlePowerOffTimeSpan;

    private IntPtr PowerDownEvent
    {
      get { return m_PowerDownEvent; }
      set { m_PowerDownEvent = value; }
    }

    private IntPtr InactivityEvent
    {
      get { return m_InactivityEvent; }
      set { m_InactivityEvent = value; }
    }

    private IntPtr ThreadStartedEvent
    {
      get { return m_ThreadStartedEvent; }
      set { m_ThreadStartedEvent = value; }
    }

    private IntPtr ThreadAbortEvent
    {
      get { return m_ThreadAbortEvent; }
      set { m_ThreadAbortEvent = value; }
    }

    private IntPtr ThreadAbortedEvent
    {
      get { return m_ThreadAbortedEvent; }
      set { m_ThreadAbortedEvent = value; }
    }

    private IntPtr PowerDownHandledNotificationEvent
    {
      get { return m_PowerDownHandledNotificationEvent; }
      set { m_PowerDownHandledNotificationEvent = value; }
    }

    private bool m_Started;
    private bool m_Disposed;
    /// <summary>
    /// Guards m_Started and the opening and closing of all handles. It is created on first use of
    /// SyncLock.
    /// </summary>
    private object m_SyncLock;
    /// <summary>
    /// Holds the raw native record. Only dwTimeout (Stop's wait) and EventName (the handled event)
    /// are read from it in this class.
    /// </summary>
    private PowerOffNotificationStruct m_NativePowerOffNotification;

    #endregion

    #region Properties
    private object SyncLock
    {
      get
      {
        if (m_SyncLock == null)
        {
          m_SyncLock = new object();
        }
        return m_SyncLock;
      }
    }
    #endregion

    #region Construction
    /// <summary>
    /// Rejects a null notification, so PowerOffNotification is non-null for the object's whole
    /// life; Equals and GetHashCode rely on that.
    /// </summary>
    public PowerOffNotificationProvider(IPowerOffNotification notification)
    {
      if (notification == null)
      {
        throw new ArgumentNullException("Ungültige Notification.");
      }
      m_PowerOffNotification = notification;
      m_HandlePowerOffTimeSpan = DEFAULT_HANDLE_POWER_OFF_TIMEOUT;
      m_NativePowerOffNotification = new PowerOffNotificationStruct();
    }
    #endregion

    #region Properties
    internal PowerOffNotificationStruct NativeNotification
    {
      get { return m_NativePowerOffNotification; }
      set { m_NativePowerOffNotification = value; }
    }
    public Ralranor.Log.ILogger Logger
    {
      get
      {
        if (m_Logger == null)
        {
          m_Logger = new Ralranor.Log.LogNull();
        }
        return m_Logger;
      }
      set { m_Logger = value; }
    }
    public IPowerOffNotification PowerOffNotification
    {
      get { return m_PowerOffNotification; }
    }
    /// <summary>
    /// Monitor locks are reentrant, so Start and Stop can call this while they already hold
    /// SyncLock.
    /// </summary>
    public bool IsStarted
    {
      get
      {
        bool returnValue;
        lock (SyncLock)
        {
          returnValue = m_Started;
        }
        return returnValue;
      }
    }
    /// <summary>
    /// The event signaled after each HandlePowerOff; it must be set in NativeNotification before
    /// Start, because Start opens it by this name.
    /// </summary>
    public string PowerDownHandledNotificationEventName
    {
      get { return NativeNotification.EventName; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns true when the worker is running afterwards, including when it was already running
    /// (only a warning is logged then). Returns false if any of the three events cannot be opened,
    /// if the worker does not confirm within the start timeout, or if an exception occurs.
    /// </summary>
    public bool StartPowerOffNotification()
    {
      bool returnValue = true;

      lock (SyncLock)
      {
        try
        {
          Logger.AddFormat(Ralranor.Log.LogLevel.Debug, "Enter StartPowerOffNotification", "PowerOffNotificationProvider.StartPowerOffNotification");
          if (!IsStarted)
          {
            //Service nutzt Kernel Event für Threaded Anwendungen, deshalb OpenEvent
            InactivityEvent = WinApi.OpenEvent((uint) WinApi.EventAccessRights.EVENT_ALL_ACCESS, false,
                                               GLOBALSERVICE_INACTIVITY_EVENT_NAME);
            PowerDownEvent = WinApi.OpenEvent((uint) WinApi.EventAccessRights.EVENT_ALL_ACCESS, false,
                                              GLOBALSERVICE_POWER_DOWN_EVENT_NAME);
            PowerDownHandledNotificationEvent = WinApi.OpenEvent((uint) WinApi.EventAccessRights.EVENT_ALL_ACCESS,
                                                                 false, PowerDownHandledNotificationEventName);
            if (returnValue)
            {
              // All three handles are needed: the worker waits on one, resets one and signals one.
              // Any handle that did open is closed and zeroed again, so a failed Start leaves no
              // service handle behind.
              returnValue = returnValue && ((InactivityEvent != IntPtr.Zero) && (PowerDownEvent != IntPtr.Zero) &&
                                            (PowerDownHandledNotificationEvent != IntPtr.Zero));
              if (!returnValue)
              {
                Logger.AddFormat(Ralranor.Log.LogLevel.Error, "Die Abfrage der benötigten Service-Events ist gescheitert",
                                 "PowerOffNotificationProvider.StartPowerOffNotification");
                if (InactivityEvent != IntPtr.Zero)
                {
                  WinApi.CloseHandle(InactivityEvent);
                  InactivityEvent = IntPtr.Zero;
                }
                if (PowerDownEvent != IntPtr.Zero)
                {
                  WinApi.CloseHandle(PowerDownEvent);
                  PowerDownEvent = IntPtr.Zero;
                }
                if (PowerDownHandledNotificationEvent != IntPtr.Zero)
                {
                  WinApi.CloseHandle(PowerDownHandledNotificationEvent);
                  PowerDownHandledNotificationEvent = IntPtr.Zero;
                }
              }
            }
            if (returnValue)
            {
              // The worker is started only after the service events are open, because it reads
              // their handle fields as soon as it runs.
              returnValue = returnValue && StartPowerOffNotificationMethode();
              if (returnValue)
              {
                m_Started = true;
              }
              else
              {
                // A worker that missed the start timeout may still be running, so it is told to
                // abort and awaited here, and m_Started stays false.
                StopPowerOffNotificationMethode();
              }
            }
          }
          else
          {
            Logger.AddFormat(Ralranor.Log.LogLevel.Warning,
                             "Überwachung zur Benachrichtigung vom PowerDownEvent ist bereits gestarted",
                             "PowerOffNotificationProvider.StartPowerOffNotification");
          }
        }
        catch (Exception exc)
        {
          // Exceptions become a false result instead of escaping, and the lock is still released
          // by the lock statement.
          returnValue = false;
          Logger.AddFormat(Ralranor.Log.LogLevel.Error,
                           "Beim Starten der Überwachung zur Benachrichtigung vom PowerDownEvent trat der Fehler <{0}> auf.",
                           "PowerOffNotificationProvider.StartPowerOffNotification", exc.Message);
        }
        Logger.AddFormat(((returnValue) ? Ralranor.Log.LogLevel.Normal : Ralranor.Log.LogLevel.Error),
                         "Leave StartPowerOffNotification - Status: {0}.",
                         "PowerOffNotificationProvider.StartPowerOffNotification",
                         ((returnValue) ? "true" : "false"));
      }
      return returnValue;
    }
    /// <summary>
    /// Stops the worker before closing the service events, because the worker still waits on the
    /// power-down event; a worker that does not confirm its exit keeps them open.
    /// </summary>
    public void StopPowerOffNotification()
    {
      bool returnValue = true;

      lock (SyncLock)
      {
        try
        {
          Logger.AddFormat(Ralranor.Log.LogLevel.Debug, "Enter StopPowerOffNotification",
                           "PowerOffNotificationProvider.StopPowerOffNotification");
          if (IsStarted)
          {
            // Stops the worker first. Afterwards ThreadAbortEvent is zero only if the worker
            // confirmed its exit, which the next line checks.
            StopPowerOffNotificationMethode();
            // The thread events are closed only once the worker confirmed its exit; until then it
            // still waits on and signals the service events, so they stay open as well.
            bool workerEnded = (ThreadAbortEvent == IntPtr.Zero);
            if (workerEnded && (InactivityEvent != IntPtr.Zero))
            {
              WinApi.CloseHandle(InactivityEvent);
              InactivityEvent = IntPtr.Zero;
            }
            if (workerEnded && (PowerDownEvent != IntPtr.Zero))
            {
              WinApi.CloseHandle(PowerDownEvent);
              PowerDownEvent = IntPtr.Zero;
            }
            if (workerEnded && (PowerDownHandledNotificationEvent != IntPtr.Zero))
            {
              WinApi.CloseHandle(PowerDownHandledNotificationEvent);
              PowerDownHandledNotificationEvent = IntPtr.Zero;
            }
            // m_Started is cleared whether or not the worker confirmed its exit.
            m_Started = false;
          }
          else
          {
            Logger.AddFormat(Ralranor.Log.LogLevel.Warning,
                             "Überwachung zur Benachrichtigung vom PowerDownEvent ist bereits beendet",
                             "PowerOffNotificationProvider.StartPowerOffNotification");
          }
        }
        catch (Exception exc)
        {
          // Like Start, failures are only logged. The finally block writes the Leave entry in both
          // cases.
          returnValue = false;
          Logger.AddFormat(Ralranor.Log.LogLevel.Error,
                           "Beim Beenden der Überwachung vom PowerDownEvent trat der Fehler <{0}> auf.",
                           "PowerOffNotificationProvider.StopPowerOffNotification", exc.Message);
        }
        finally
        {
          Logger.AddFormat(((returnValue) ? Ralranor.Log.LogLevel.Normal : Ralranor.Log.LogLevel.Error),
                           "Leave StopPowerOffNotification - Status: {0}.",
                           "PowerOffNotificationProvider.StopPowerOffNotification",
                           ((returnValue) ? "true" : "false"));
        }
      }
    }
    /// <summary>
    /// Creates the three unnamed thread events, starts the worker, and blocks until the worker
    /// reports either "started" or "ended", or until the timeout passes.
    /// </summary>
    private bool StartPowerOffNotificationMethode()
    {
      bool returnValue = true;

      Logger.AddFormat(Ralranor.Log.LogLevel.Info, "Enter StartPowerOffNotificationMethode",
                       "PowerOffNotificationProvider.StartPowerOffNotificationMethode");

      ThreadStartedEvent = WinApi.CreateEvent(false, false, null);
      ThreadAbortEvent = WinApi.CreateEvent(false, false, null);
      ThreadAbortedEvent = WinApi.CreateEvent(false, false, null);

      // Array order gives the meaning of the wait result: 0 means ThreadStartedEvent fired, 1
      // means the worker already ended, and any other value is a timeout or a failure.
      IntPtr[] events = new IntPtr[2] {ThreadStartedEvent, ThreadAbortedEvent};

      // IsBackground is left unset, so this thread keeps the process alive until Stop makes it
      // leave its loop.
      Thread t = new Thread(new ThreadStart(PowerOffNotificationMethode));
      t.Start();

      // THREAD_STARTING_STOPPING_TIMEOUT is 2 s, which becomes 2000 ms here. Only result 0 counts
      // as success, so a worker that ends at once (result 1) also fails Start.
      int waitResult = WinApi.WaitForMultipleObjects(events, false, (int) THREAD_STARTING_STOPPING_TIMEOUT.TotalMilliseconds);
      if (waitResult == 0)
      {
        Logger.AddFormat(Ralranor.Log.LogLevel.Debug, "Notification Thread started",
                         "PowerOffNotificationProvider.StartPowerOffNotification");
      }
      else
      {
        Logger.AddFormat(Ralranor.Log.LogLevel.Error, "Notification Thread starting failed",
                         "PowerOffNotificationProvider.StartPowerOffNotification");
        returnValue = false;
      }

      Logger.AddFormat(((returnValue) ? Ralranor.Log.LogLevel.Info : Ralranor.Log.LogLevel.Error),
                       "Leave StartPowerOffNotificationMethode - Status: {0}.",
                       "PowerOffNotificationProvider.StartPowerOffNotificationMethode",
                       ((returnValue) ? "true" : "false"));

      return returnValue;
    }
    /// <summary>
    /// Asks the worker to leave its loop and waits for ThreadAbortedEvent. If there is no worker
    /// (ThreadAbortEvent zero), it does nothing and logs success.
    /// </summary>
    private void StopPowerOffNotificationMethode()
    {
      Logger.AddFormat(Ralranor.Log.LogLevel.Info, "Enter StopPowerOffNotificationMethode",
                       "PowerOffNotificationProvider.StopPowerOffNotificationMethode");
      bool returnValue = (ThreadAbortEvent == IntPtr.Zero);
      if (!returnValue)
      {
        WinApi.SetEvent(ThreadAbortEvent);
        int num = (int) THREAD_STARTING_STOPPING_TIMEOUT.TotalMilliseconds;
        // The worker only sees the abort after HandlePowerOff returns, so the wait is at least the
        // notification's own timeout. Example: dwTimeout 5000 gives 5000 ms, dwTimeout 0 gives
        // 2000 ms.
        int timeout = Math.Max(num, NativeNotification.dwTimeout);
        num = WinApi.WaitForSingleObject(ThreadAbortedEvent, timeout);
        // A wait result of 0 means ThreadAbortedEvent fired.
        if (num == 0)
        {
          Logger.AddFormat(Ralranor.Log.LogLevel.Debug, "Notification Thread finished",
                           "PowerOffNotificationProvider.StopPowerOffNotification");
          returnValue = true;
        }
        else
        {
          Logger.AddFormat(Ralranor.Log.LogLevel.Error, "Notification Thread finished failed",
                           "PowerOffNotificationProvider.StopPowerOffNotification");
          returnValue = false;
        }
        // The thread events are closed only after a confirmed exit. On timeout they stay open
        // because the worker may still wait on or signal them.
        if (returnValue)
        {
          if (ThreadStartedEvent != IntPtr.Zero)
          {
            WinApi.CloseHandle(ThreadStartedEvent);
            ThreadStartedEvent = IntPtr.Zero;
          }
          if (ThreadAbortEvent != IntPtr.Zero)
          {
            WinApi.CloseHandle(ThreadAbortEvent);
            ThreadAbortEvent = IntPtr.Zero;
          }
          if (ThreadAbortedEvent != IntPtr.Zero)
          {
            WinApi.CloseHandle(ThreadAbortedEvent);
            ThreadAbortedEvent = IntPtr.Zero;
          }
        }
      }
      Logger.AddFormat(((returnValue) ? Ralranor.Log.LogLevel.Info : Ralranor.Log.LogLevel.Error),
                       "Leave StopPowerOffNotificationMethode - Status: {0}.",
                       "PowerOffNotificationProvider.StopPowerOffNotificationMethode",
                       ((returnValue) ? "true" : "false"));
    }
    /// <summary>
    /// Worker body. It must signal ThreadStartedEvent once it runs and ThreadAbortedEvent when it
    /// leaves; both the start wait and the stop wait depend on these signals.
    /// </summary>
    private void PowerOffNotificationMethode()
    {
      bool isClosed = false;
      // Index 0 is power-down and index 1 is abort. When both are signaled, WaitForMultipleObjects
      // reports the lowest index, so a pending power-down is handled before the abort.
      IntPtr[] notifications = new IntPtr[2];
      if (PowerOffNotification != null)
      {
        notifications[0] = PowerDownEvent;
        notifications[1] = ThreadAbortEvent;

        //Thread gestartet -> Haupt-Thread informieren
        WinApi.SetEvent(ThreadStartedEvent);
        Logger.AddFormat(Ralranor.Log.LogLevel.Info, "PowerOffNotificationMethode started",
                         "PowerOffNotificationProvider.PowerOffNotificationMethode");

        while (!isClosed)
        {
          // Waits without a timeout, so the loop leaves only through the abort event.
          int response = WinApi.WaitForMultipleObjects(notifications, false, Win32.INFINITE);
          switch (response)
          {
            case (0):
              Logger.AddFormat(Ralranor.Log.LogLevel.Info, "Power Down Reached",
                               "PowerOffNotificationProvider.PowerOffNotificationMethode");
              // The inactivity event is reset before the handler runs.
              WinApi.ResetEvent(InactivityEvent);
              // Handler exceptions are logged and swallowed, so the handled event below is still
              // signaled and the loop keeps waiting for further power-downs.
              try
              {
                PowerOffNotification.HandlePowerOff();
              }
              catch (Exception exc)
              {
                Logger.AddFormat(Ralranor.Log.LogLevel.Error,
                                 "Bei der Behandlung von HandlePowerOff der Schnittstelle <{0}> trat die unerwartete Ausnahme <{1}> auf.",
                                 "PowerOffNotificationProvider.PowerOffNotificationMethode",
                                 PowerOffNotification.ToString(), exc.Message);
              }
              // Tells the waiting party that this client finished its power-off handling.
              WinApi.SetEvent(PowerDownHandledNotificationEvent);
              break;
            case (1):
              Logger.AddFormat(Ralranor.Log.LogLevel.Info, "Close PowerOffNotificationMethode",
                               "PowerOffNotificationProvider.PowerOffNotificationMethode");
              // The abort event is reset before the loop exits.
              WinApi.ResetEvent(ThreadAbortEvent);
              isClosed = true;
              break;
            // Any other wait result is logged and the wait is simply repeated.
            default:
              Logger.AddFormat(Ralranor.Log.LogLevel.Warning, "Unknown Notification",
                               "PowerOffNotificationProvider.PowerOffNotificationMethode");
              break;
          }
        }
      }
      else
      {
        Logger.AddFormat(Ralranor.Log.LogLevel.Error, "Notification nicht gesetzt",
                         "PowerOffNotificationProvider.ApplicationNotificationMethode");
      }
      // Signaled on every exit path, including a missing notification, so neither Start's nor
      // Stop's wait has to run into its timeout.
      WinApi.SetEvent(ThreadAbortedEvent);
    }
    #endregion

    #region IDispose Implementation

    /// <summary>
    /// Only the first disposing call stops the worker. m_Disposed is set in every case, so later
    /// calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!m_Disposed)
      {
        if (disposing)
        {
          StopPowerOffNotification();
        }
      }
      m_Disposed = true;
    }

    /// <summary>
    /// Stops notification through StopPowerOffNotification, which logs a warning instead of failing
    /// when nothing was started.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #region Object overrides
    /// <summary>
    /// Two providers are equal when their wrapped notifications are equal. Which handles are open
    /// and whether the worker runs play no part.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool returnValue = false;
      if ((obj is PowerOffNotificationProvider) && (PowerOffNotification.Equals(((PowerOffNotificationProvider) obj).PowerOffNotification)))
      {
        returnValue = true;
      }
      return returnValue;
    }

    /// <summary>
    /// The hash is taken from the wrapped notification, matching Equals, so equal providers hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
      if (PowerOffNotification != null)
      {
        return PowerOffNotification.GetHashCode();
      }
      else
      {
        return base.GetHashCode();
      }
    }
    #endregion

    #region Native Structures
    /// <summary>
    /// A fixed 0x216 (534) byte record stored in a managed array. dwSize sits at offset 0,
    /// dwProcessId at 4, dwTimeout at 8, and the name at 12 to 531 (520 bytes).
    /// </summary>
    internal struct PowerOffNotificationStruct
    {
      #region Attribute
      private const int STRUCTURE_LENGTH = 0x216;
      /// <summary>
      /// Allocated on the first Buffer access. Because this is a struct, copies made before that
      /// allocation do not share the array, while copies made afterwards share it.
      /// </summary>
      private byte[] m_Buffer;
      #endregion

      #region Implementation
      public byte[] Buffer
      {
        get
        {
          if (m_Buffer == null)
          {
            m_Buffer = new byte[STRUCTURE_LENGTH];
          }
          return m_Buffer;
        }
      }

      public static int StructSize
      {
        get { return STRUCTURE_LENGTH; }
      }

      /// <summary>
      /// Each integer field is four bytes in the platform's byte order, written and read through
      /// BitConverter.
      /// </summary>
      public int dwSize
      {
        get { return BitConverter.ToInt32(Buffer, 0); }
        set { Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, 4); }
      }

      public int dwProcessId
      {
        get { return BitConverter.ToInt32(Buffer, 4); }
        set { Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 4, 4); }
      }

      public int dwTimeout
      {
        get { return BitConverter.ToInt32(Buffer, 8); }
        set { Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 8, 4); }
      }
      /// <summary>
      /// Decodes 520 bytes from offset 12 as UTF-16 (260 characters) and cuts at the first NUL.
      /// Example: 'A','B',NUL gives "AB", a leading NUL gives an empty string, and no NUL gives all
      /// 260 characters. There is no setter; the name enters only by writing into Buffer.
      /// </summary>
      public string EventName
      {
        get
        {
          string fullName = Encoding.Unicode.GetString(Buffer, 12, 520);
          int index = fullName.IndexOf('\0');
          if (index == -1)
          {
            return fullName;
          }
          else if (index == 0)
          {
            return String.Empty;
          }
          else
          {
            return fullName.Substring(0, index);
          }
        }
      }
      #endregion
    }
    #endregion
  }
}
