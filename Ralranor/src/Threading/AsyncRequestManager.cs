using Ralranor.Log;
using System;
using System.Runtime;
using System.Threading;

namespace Ralranor.Threading
{
    /// <summary>
    /// Runs at most one AsyncRequest at a time; a new one may start only after the previous one has
    /// completed.
    /// </summary>
    public class AsyncRequestManager
    {
        /// <summary>
        /// Konstruktor des Request-Managers.
        /// </summary>
        /// <param name="logger">Logger für Meldungen.</param>
        public AsyncRequestManager(ILogger logger)
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Starten eines Vorganges.
        /// </summary>
        /// <param name="request">Vorgang.</param>
        /// <param name="callback">Rückruffunktion.</param>
        /// <param name="state">Vorgabe von Referenzen für den Vorgang.</param>
        /// <returns>AsyncResult.</returns>
        public IAsyncResult BeginRequest(AsyncRequest request, AsyncCallback callback, object state)
        { return BeginRequest(request, callback, state, ThreadPriority.Normal); }

        /// <summary>
        /// Starten eines Vorganges.
        /// </summary>
        /// <param name="request">Vorgang.</param>
        /// <param name="callback">Rückruffunktion.</param>
        /// <param name="state">Vorgabe von Referenzen für den Vorgang.</param>
        /// <param name="priority">Priorität.</param>
        /// <returns>AsyncResult.</returns>
        public IAsyncResult BeginRequest(AsyncRequest request, AsyncCallback callback, object state, ThreadPriority priority)
        {
            // The check and the replacement happen under one lock, so two callers cannot both
            // start a request.
            lock (this.m_Sync)
            {
                bool result = true;
                // Wenn ein Vorgang bereits läuft => Meldung
                if (result)
                {
                    result = result && ((m_Request == null || m_Request.IsCompleted));
                    // Meldung, weil bereits vorhanden.
                    if (!result)
                    {
                        // A busy manager logs an error and returns null instead of throwing, so
                        // callers must check the result.
                        m_Logger.AddFormat(LogLevel.Error
                            , "Vorgang ({0}) noch nicht beendet"
                            , "AsyncRequestManager.BeginRequest"
                            , new Object[] { m_Request });
                    }
                }
                // Vorgang starten
                if (result)
                {
                    m_Request = request;
                    // Begin runs while the lock is held, so IsRequestPending and other
                    // BeginRequest calls wait until it returns.
                    m_Request.Begin(callback, state, priority);
                }
                return (result ? (IAsyncResult)m_Request : null);
            }
        }

        /// <summary>
        /// Überprüfung des Vorgangs.
        /// </summary>
        /// <param name="asyncResult">IAsyncResult der Anfrage.</param>
        public void ValidateRequest(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult", "Ungültiger Vorgang");
            }
            // Only the most recently started request passes; once a new one has begun, results of
            // earlier ones are rejected.
            if (!Object.ReferenceEquals(asyncResult, m_Request))
            {
                throw new InvalidOperationException("Unbekannter Vorgang");
            }
        }

        private object m_Sync = new object();

        /// <summary>
        /// Gibt an, ob ein Vorgang läuft.
        /// </summary>
        public bool IsRequestPending
        {
            get
            {
                bool result;
                lock (this.m_Sync)
                {
                    result = (m_Request != null) && !m_Request.IsCompleted;
                }
                return result;
            }
        }

        /// <summary>
        /// Logger für Meldungen
        /// </summary>
        private ILogger m_Logger;
        /// <summary>
        /// Zuletzt gestarteter Vorgang.
        /// </summary>
        private AsyncRequest m_Request;
    }
}
