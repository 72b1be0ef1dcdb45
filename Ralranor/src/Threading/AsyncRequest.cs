using Ralranor.Log;
using System;
using System.Runtime;
using Ralranor.Native;
using System.Threading;

namespace Ralranor.Threading
{
    /// <summary>
    /// Basisklasse für einen asynchronen Vorgang.
    /// </summary>
    /// <remarks>
    /// Bereitstellung von Methoden für eine sichere
    /// gleichzeitige Beendigung von Vorgängen.
    /// </remarks>
    public abstract class AsyncRequest : IAsyncResult
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="logger">Logger für Meldungen.</param>
        public AsyncRequest(ILogger logger)
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Start einer asynchronen Methode.
        /// </summary>
        /// <param name="callback">Rückrufprozedur.</param>
        /// <param name="state">Zusatzinformationen.</param>
        public void Begin(AsyncCallback callback, object state)
        {
            // Asynchroner Aufruf
            Begin(callback, state, true, this);
        }

        /// <summary>
        /// Start einer asynchronen Methode.
        /// </summary>
        /// <param name="callback">Rückrufprozedur.</param>
        /// <param name="state">Zusatzinformationen.</param>
        /// <param name="priority">Priorität.</param>
        public void Begin(AsyncCallback callback, object state, ThreadPriority priority)
        {
            // Asynchroner Aufruf
            Begin(callback, state, true, this, priority);
        }

        /// <summary>
        /// Abbruch der asynchronen Methode.
        /// </summary>
        /// <returns>Gibt true zurück wenn die asynchrone Methode abgebrochen wurde,
        /// bzw. false wenn die Methode bereits beendet war.</returns>
        public bool Abort()
        {
            bool result = true;
            Init();
            lock (m_AbortSync)
            {
                if (!m_Aborted)
                {
                    // Vorgang noch nicht beendet
                    result = result && ((this.m_State == AsyncRequestState.Pending));
                    if (result)
                    {
                        // Bereitstellung des Abbruchsignals
                        m_Aborted = true;
                        Logger.AddFormat(LogLevel.Debug
                            , "Abbruch des Vorganges <{0}>"
                            , "AsyncRequest.Abort"
                            , new Object[] { this.GetType().ToString() });
                    }
                    else
                    {
                        // Meldung, daß Vorgang bereits beendet ist.
                        Logger.AddFormat(LogLevel.Warning
                            , "Vorgang <{0}> wurde bereits beendet"
                            , "AsyncRequest.Abort"
                            , new Object[] { this.GetType().ToString() });
                    }
                }
            }
            return result;
        }

        ///<summary>
        /// Start einer asynchronen Methode.
        ///</summary>
        ///<param name="callback">Rückrufprozedur.</param>
        ///<param name="state">Zusatzinformationen.</param>
        ///<param name="async">Asynchronität.</param>
        ///<param name="result">Resultat für AsyncCallback.</param>
        ///<remarks>Unterstützung für asynchrone und synchrone Ausführung.</remarks>
        internal void Begin(AsyncCallback callback, object state, bool async, IAsyncResult result)
        { Begin(callback, state, async, result, ThreadPriority.Normal); }

        ///<summary>
        /// Start einer asynchronen Methode.
        ///</summary>
        ///<param name="callback">Rückrufprozedur.</param>
        ///<param name="state">Zusatzinformationen.</param>
        ///<param name="async">Asynchronität.</param>
        ///<param name="result">Resultat für AsyncCallback.</param>
        ///<param name="priority">Priorität.</param>
        ///<remarks>Unterstützung für asynchrone und synchrone Ausführung.</remarks>
        internal void Begin(AsyncCallback callback, object state, bool async, IAsyncResult result, ThreadPriority priority)
        {
            lock (m_Sync)
            {
                // Start des Vorganges
                Logger.AddFormat(LogLevel.Debug
                    , "Beginne Vorgang <{0}>"
                    , "AsyncRequest.Begin"
                    , new Object[] { this.GetType() });

                // Sichern der Callback-Funktionen
                m_AsyncCallback = callback;
                m_AsyncState = state;
                m_Result = result;
                // Ereignisse initialisieren
                Init();
                // Start des Vorganges
                BeginEvent.Set();
                // Je nach Methode
                if (async)
                {
                    // Konstruktion des Verarbeitungsthreads
                    Thread worker = new Thread(ThreadMethod);
                    worker.Name = this.GetType().Name + "-Worker";
                    worker.Priority = priority;
                    worker.Start();
                }
                else
                    // Eintritt in die Thread-Rutine zur Ausführung
                    // als synchronen Vorgang.
                    ThreadMethod();
            }
        }

        /// <summary>
        /// Zugriff auf den Logger für Meldungen.
        /// </summary>
        protected ILogger Logger
        { get { return m_Logger; } }

        /// <summary>
        /// Status des Vorganges abrufen.
        /// </summary>
        protected AsyncRequestState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        /// <summary>
        /// Event Objekt für Ende.
        /// </summary>
        protected NativeEvent EndEvent
        { get { return m_EndEvent; } }

        /// <summary>
        /// Zustellung der Abbruchanforderung.
        /// </summary>
        protected bool Aborted
        {
            get
            {
                bool result;
                lock (m_AbortSync)
                {
                    result = m_Aborted;
                }
                return result;
            }
        }

        #region Interne Methoden
        /// <summary>
        /// Event Objekt für Start.
        /// </summary>
        private NativeEvent BeginEvent
        { get { return m_BeginEvent; } }

        /// <summary>
        /// Warten auf Beendigung des Vorgangs und
        /// Aufruf von Endmethoden der Abgeleiteten.
        /// </summary>
        /// <param name="force">Gibt an, ob die Beendigung forciert werden soll.</param>
        protected void EndInternal(bool force)
        {
            Logger.AddFormat(LogLevel.Debug
                , "Warte auf das Ende des Vorganges <{0}>"
                , "AsyncRequest.EndInternal"
                , new Object[] { this.GetType() });

            Init();
            BeginEvent.WaitOne();
            lock (m_Sync)
            {
                Logger.AddFormat(LogLevel.Debug
                    , "Beende Vorgang{0}"
                    , "AsyncRequest.EndInternal"
                    , new Object[] { (force ? " (forciert)" : "") });

                // Rufprozedur löschen
                m_AsyncCallback = null;
                // Status prüfen.
                if (State == AsyncRequestState.Closed)
                {
                    throw new InvalidOperationException("Vorgang bereits beendet");
                }
                // Wenn gefordert, Beendigung forcieren.
                if (force)
                {
                    // Event setzen.
                    EndEvent.Set();
                }
                // Warten auf Ende des Vorganges.
                AsyncWaitHandle.WaitOne();
                // Ressourcen der Interaktionsvariablen des Vorganges schliessen.
                BeginEvent.Close();
                EndEvent.Close();
                AsyncWaitHandle.Close();
                // Ende des Vorganges.
                State = AsyncRequestState.Closed;
                Logger.AddFormat(LogLevel.Debug
                    , "Vorgang beendet"
                    , "AsyncRequest.EndInternal"
                    , new Object[0]);

                if (m_AsyncException != null)
                    throw m_AsyncException;
            }
        }
        #endregion

        #region Private Methoden
        [NonSerialized]
        private object m_InitSync = new object();
        [NonSerialized]
        private object m_AbortSync = new object();

        /// <summary>
        /// Initialisieren.
        /// </summary>
        private void Init()
        {
            lock (m_InitSync)
            {
                if (!m_Initialized)
                {
                    // Anlegen interner Ereignisse.
                    m_State = AsyncRequestState.Pending;
                    m_BeginEvent = new NativeEvent(true, false);
                    m_CompletedEvent = new NativeEvent(true, false);
                    m_EndEvent = new NativeEvent(true, false);
                    m_Initialized = true;
                }
            }
        }

        /// <summary>
        /// Threadmethode für den Vorgang.
        /// </summary>
        private void ThreadMethod()
        {
            try
            {
                // Erzeugung und Wartephase durchführen.
                DoAsyncRequest();
            }
            catch (Exception e)
            {
                Logger.AddFormat(LogLevel.Warning
                    , "Ausnahme bei Vorgang <{0}>: {1}"
                    , "AsyncRequest.ThreadMethod"
                    , new Object[] { this.GetType(), e });

                m_AsyncException = e;
            }
            finally
            {
                lock (m_AbortSync)
                {
                    // Vorgang beendet.
                    // Jetzt kann ein Aufruf der End-Methode ausgeführt
                    // werden.
                    m_State = AsyncRequestState.Completed;
                }
                // Jetzt kann Ende des Vorganges gemeldet werden.
                m_CompletedEvent.Set();
            }

            lock (m_Sync)
            {
                // Jetzt erst die AsyncCallback Methode aufrufen
                // nachdem das Ende Event ausgelöst wurde,
                // also nach Setzen des State=StatePhaseCompleted.
                if (m_AsyncCallback != null)
                {
                    // Falls ein Abbruch zuvor bearbeitet wurde.
                    if (this.Aborted)
                    {
                        // Jetzt Abarbeitung des Abbruchs.
                        try
                        { this.EndInternal(true); }
                        catch { /*ignore exception*/ }
                    }
                    else
                    {
                        if (m_Result != null)
                            // AsyncCallback Methode mit Resultat Interface aufrufen.
                            m_AsyncCallback(m_Result);
                        else
                            // AsyncCallback Methode mit This Interface aufrufen.
                            m_AsyncCallback(this);
                    }
                }
            }
        }
        #endregion

        #region Abstrakte Methoden
        /// <summary>
        /// Methode für den asynchronen Aufruf von einem anderen Thread.
        /// </summary>
        public abstract void DoAsyncRequest();
        #endregion

        #region Interaktionsvariablen
        [NonSerialized]
        private object m_Sync = new object();
        // Logger für Meldungen.
        [NonSerialized]
        private ILogger m_Logger;
        // AsyncCallback Objekt für BeginXXXX/EndXXXX Methoden
        [NonSerialized]
        private AsyncCallback m_AsyncCallback;
        // Resulat für den AsyncCallback Aufruf.
        [NonSerialized]
        private IAsyncResult m_Result;
        // Referenz auf die Anwenderobjektreferenz für das asynchrone Objekt
        [NonSerialized]
        private Object m_AsyncState;
        // Status des asynchronen Vorganges
        [NonSerialized]
        private AsyncRequestState m_State;
        // Event Objekt für Beginn des Vorganges
        [NonSerialized]
        private NativeEvent m_BeginEvent;
        // Event Objekt für Ende des Vorganges
        [NonSerialized]
        private NativeEvent m_CompletedEvent;
        // Event Objekt für die EndXXXX Methode
        [NonSerialized]
        private NativeEvent m_EndEvent;
        // Exception für asynchrone Verarbeitung.
        [NonSerialized]
        private Exception m_AsyncException;
        // Flagge, ob die Initialisierung bereits durchgeführt wurde.
        [NonSerialized]
        private bool m_Initialized;
        // Flagge für Abbruchsignal.
        [NonSerialized]
        private bool m_Aborted;

        #endregion

        #region Interface IAsyncResult Implementation
        /// <summary>
        /// Zugriff auf Referenz für Anwenderobjekt.
        /// </summary>
        public Object AsyncState
        {
            get { return m_AsyncState; }
        }

        /// <summary>
        /// Immer false, aber keinen Timeout provozieren, da sonst
        /// in EndSend exception für Timeout geworfen wird.
        /// </summary>
        public Boolean CompletedSynchronously
        {
            get { return false; }
        }

        /// <summary>
        /// Wait Handle für Beendigung.
        /// </summary>
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { Init(); return m_CompletedEvent; }
        }

        /// <summary>
        /// Abfrage, ob der Vorgang abgeschlossen wurde.
        /// </summary>
        public bool IsCompleted
        {
            get { return ((this.State == AsyncRequestState.Completed || this.State == AsyncRequestState.Closed)); }
        }
        #endregion
    }
}
