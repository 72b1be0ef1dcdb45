#region Using-Directives

using System;
using System.Collections;
using System.Threading;

#endregion


namespace Ralranor.Threading
{
	/// <summary>
	/// Serialisiert alle Anfragen die in sequentiell an ein <see cref="SerializeableRequests"/> übergeben werden.
	/// Das Object kapselt einen eigenen Server-Thread zur Verarbeitung der Anfragen.
	/// </summary>
	public class SerializeableRequests
	{
		#region Private Members

		private Ralranor.Log.ILogger m_Logger;
		private Queue m_RequestQueue;
		private Thread m_RequestThread;
		private bool m_NewThreadNeeded = true;
		private object m_Sync = new object();

		#endregion


		#region Life-Time

		/// <summary>
		/// Initialisiert eine neue Instanz.
		/// </summary>
		public SerializeableRequests( Ralranor.Log.ILogger logger)
		{
			m_Logger = logger;
			m_RequestQueue = new Queue();
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Startet eine Anfrage.
		/// </summary>
		/// <param name="request"><see cref="SerializeableRequest"/>, welche abgearbeitet werden soll.</param>
		/// <returns>Ein asynchrones Handle, welches mit der Ursprungsfunktion Begin[...] korrespondiert oder <see langword="null"/>, 
		/// wenn die Anforderung nicht verarbeitet werden kann (siehe Fehlermeldungen im Logger).</returns>
		public IAsyncResult Begin( SerializeableRequest request)
		{
			lock ( m_Sync)
			{
				bool retValue = true;

				// A request is rejected when null, already completed or already queued, so the
				// same object is never processed twice.
				retValue = retValue && ( null != request && !request.IsCompleted && !m_RequestQueue.Contains( request));
				if ( !retValue)
				{
					m_Logger.AddFormat( Ralranor.Log.LogLevel.Error, "Die Anfrage kann nicht verarbeitet werden.", "SerializeableRequests.BeginRequest");
				}

				if ( retValue)
				{
					m_RequestQueue.Enqueue( request);
					// A worker is started only for the first entry and only when no worker is
					// running; later requests join the queue the running worker is still draining.
					if ( 1 == m_RequestQueue.Count && m_NewThreadNeeded)
					{
						m_NewThreadNeeded = false;
// Starte einen Thread, der die Anfragen in der Schlange bearbeitet.
						m_RequestThread = new Thread( new ThreadStart( RequestThreadMethod));
						m_RequestThread.Start();
					}
				}

				// The request itself serves as the IAsyncResult handle, so callers pass it back to
				// ValidateRequest.
				return retValue ? request : null;
			}
		}

		/// <summary>
		/// Prüft, ob der übergebene asynchrone Vorgang nachgehalten ist und ein <see cref="SerializeableRequest"/> übergeben wurde.
		/// </summary>
		public void ValidateRequest( IAsyncResult asyncResult)
		{
			if ( null == asyncResult)
			{
				throw new ArgumentNullException( "asyncResult", "Ungültige asynchrone Operation");
			}
			else if ( !( asyncResult is SerializeableRequest)) 			
			{
				throw new InvalidOperationException( "Unbekannter asynchroner Vorgang");
			}
		}
		#endregion


		#region Private Methods

		/// <summary>
		/// Arbeitet die Anfragen in der Warteschlange ab.
		/// </summary>
		private void RequestThreadMethod()
		{
			// Dequeue and the empty check share the lock with Begin, so a request enqueued just
			// before the worker exits is never stranded: either the worker sees it or Begin sees
			// m_NewThreadNeeded set.
			while( true)
			{
				SerializeableRequest request;
				lock ( m_Sync)
				{
					if ( m_RequestQueue.Count > 0)
					{
						request = (SerializeableRequest)m_RequestQueue.Dequeue();
					}
					else
					{
						// Cleared under the lock before the worker leaves, so the next Begin
						// starts a fresh worker.
						m_NewThreadNeeded = true;
						break;
					}
					m_Logger.AddFormat( Ralranor.Log.LogLevel.Debug, "Beginn mit der Abarbeitung einer neuen Anfrage.", "SerializeableRequests.RequestThreadMethod");
				}
				// Runs outside the lock so Begin can keep queueing while a request is being
				// processed.
				request.BeginRequest();
			}
		}
		#endregion
	}
}
