using System;
using System.Runtime;
using System.Threading;

namespace Ralranor.Threading
{
    /// <summary>
    /// Klasse für Vorgangsserialisierung über Remoting-Schnittstellen.
    /// </summary>
    [Serializable]
    public class SerializeableRequest : IAsyncResult
    {
        // Callback-Methode
        [NonSerialized]
        private AsyncCallback m_callback;
        // Anwenderobjekt der Anfrage
        [NonSerialized]
        private object m_state;
        // Vorgangsobjekt für asynchrone Aktivitäten
        private AsyncRequest m_Request;

        /// <summary>
        /// Konstruktor der SerializeableRequest-Klasse.
        /// </summary>
        /// <param name="request">Bestehender Vorgang.</param>
        /// <param name="callback">Zu aktivierende Callback-Methode.</param>
        /// <param name="state">Anwenderobjekt.</param>
        public SerializeableRequest(AsyncRequest request, AsyncCallback callback, object state)
        {
            if (request == null)
                throw new ArgumentNullException("Ungültige Anfrage.");
            m_Request = request;
            m_callback = callback;
            m_state = state;
        }

        /// <summary>
        /// Starten der asynchronen Aktivität.
        /// </summary>
        internal void BeginRequest()
        { /*async=false*/m_Request.Begin(m_callback, m_state, false, this); }

        /// <summary>
        /// Zugriff auf den asynchronen Vorgang.
        /// </summary>
        public AsyncRequest Request
        { get { return m_Request; } }

        // --- IAsyncResult Interface ---
        /// <summary>
        /// Zugriff auf Anwenderobjektreferenz.
        /// </summary>
        public object AsyncState
        { get { return m_state; } }

        /// <summary>
        /// Zugriff auf Flagge, ob der Vorgang synchron ausgeführt wurde.
        /// </summary>
        public bool CompletedSynchronously
        { get { return Request.CompletedSynchronously; } }

        /// <summary>
        /// Zugriff auf Synchronisationsobjekt.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        { get { return Request.AsyncWaitHandle; } }

        /// <summary>
        /// Zugriff auf Flagge, ob der Vorgang beendet wurde.
        /// </summary>
        public bool IsCompleted
        { get { return Request.IsCompleted; } }
    }
}
