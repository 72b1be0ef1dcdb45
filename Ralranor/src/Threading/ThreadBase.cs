using System;
using System.Threading;


namespace Ralranor.Threading
{
	/// <summary>
	/// Kapselt ein Thread-Objekt.
	/// </summary>
	public abstract class ThreadBase
	{
		#region Private Members

		private object m_SyncLock = new object();

		private Thread m_Thread;
		private NativeEvent m_ThreadStartedEvent;
		private NativeEvent m_ThreadAbortedEvent;
		private NativeEvent m_ThreadShutdownEvent;
		private NativeEvent m_ThreadSuspendEvent;
		private NativeEvent m_ThreadSuspendedEvent;
		private NativeEvent m_ThreadResumeEvent;

		private bool m_ThreadStarted;
		private bool m_ThreadFinished;
		private volatile bool m_StopRequested;

		#endregion


		#region Life-Time

		/// <summary>
		/// Initialisiert eine neue Instanz.
		/// </summary>
		protected ThreadBase() : base()
		{
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Startet den Thread.
		/// </summary>
		public void Start()
		{
			Start( ThreadPriority.Normal);
		}

		/// <summary>
		/// Startet den Thread.
		/// </summary>
		public void Start( ThreadPriority priority)
		{
			lock ( m_SyncLock)
			{
				if ( !m_ThreadStarted)
				{
					m_ThreadFinished = false;
					m_StopRequested = false;
					// Started, aborted and suspended events are manual-reset and stay signalled
					// once set; shutdown, suspend and resume are auto-reset and are consumed by
					// one wait.
					m_ThreadStartedEvent = new NativeEvent( true, false, null);
					m_ThreadAbortedEvent = new NativeEvent( true, false, null);
					m_ThreadShutdownEvent = new NativeEvent( false, false, null);
					m_ThreadSuspendEvent = new NativeEvent( false, false, null);
					m_ThreadSuspendedEvent = new NativeEvent( true, false, null);
					m_ThreadResumeEvent = new NativeEvent( false, false, null);
					m_Thread = new Thread( new ThreadStart( ThreadMethodInternal));

					string threadName = ThreadName;
					if ( null != threadName)
					{
						m_Thread.Name = threadName;
					}
					m_Thread.Priority = priority;
					m_Thread.IsBackground = IsBackground;
					m_Thread.Start();
					// Blocks the caller until the new thread has actually entered
					// ThreadMethodInternal, so the started flag is only set once the thread runs.
					m_ThreadStarted = m_ThreadStartedEvent.WaitOne();
					m_ThreadStartedEvent.Close();
					m_ThreadStartedEvent = null;
				}
				else
				{
					// A second Start on a running thread only resumes it.
					Resume();
				}
			}
		}

		/// <summary>
		/// Beendet den Thread.
		/// </summary>
		public void Stop()
		{
			Stop( TimeSpan.MaxValue);
		}

		public void Stop( TimeSpan timeout)
		{
			lock ( m_SyncLock)
			{
				if ( m_ThreadStarted)
				{
					// Resume is also set so a thread parked in CheckState's suspend wait wakes up
					// and sees the shutdown.
					m_StopRequested = true;
					m_ThreadShutdownEvent.Set();
					m_ThreadResumeEvent.Set();
					// With TimeSpan.MaxValue this waits for the thread to finish on its own; on a
					// finite timeout the thread is aborted.
					if ( !m_ThreadAbortedEvent.WaitOne( timeout))
					{
						m_Thread.Abort();
					}
					m_ThreadAbortedEvent.Close(); m_ThreadAbortedEvent = null;
					m_ThreadShutdownEvent.Close(); m_ThreadShutdownEvent = null;
					m_ThreadSuspendEvent.Close(); m_ThreadSuspendEvent = null;
					m_ThreadSuspendedEvent.Close(); m_ThreadSuspendedEvent = null;
					m_ThreadResumeEvent.Close(); m_ThreadResumeEvent = null;
					m_ThreadStarted = false;
				}
			}
		}

		/// <summary>
		/// Setzt die Threadausführung fort, falls er derzeit pausiert wurde.
		/// </summary>
		public void Resume()
		{
			lock ( m_SyncLock)
			{
				if ( m_ThreadStarted)
				{
					m_ThreadResumeEvent.Set();	// kann von jedem Thread aufgerufen werden
				}
			}
		}

		/// <summary>
		/// Pausiert die Threadausführung.
		/// </summary>
		public void Suspend()
		{
			// From another thread the caller blocks until the worker confirms it is suspended or
			// has ended; a thread suspending itself must not wait on itself.
			if ( !Thread.CurrentThread.Equals( m_Thread))	// Pausieren von einem fremden Thread aus.
			{
				lock ( m_SyncLock)
				{
					if ( m_ThreadStarted)
					{
						m_ThreadSuspendEvent.Set();
						NativeEvent.WaitAny( new NativeEvent[]{m_ThreadSuspendedEvent, m_ThreadAbortedEvent});
					}
				}
			}
			else	// Pausieren von sich selber aus
			{
				m_ThreadSuspendEvent.Set();
			}
		}

		public bool IsRunning
		{
			get 
			{
				bool retValue;
				lock ( m_SyncLock)
				{
					retValue = m_ThreadStarted && !m_ThreadFinished;
				}
				return retValue;
			}
		}

		#endregion


		#region Protected Members

		/// <summary>
		/// Kapselt die eigentliche Threadmethode, wobei sichergestellt ist,
		/// daß jede Exception innerhalb des Threads abgefangen wird.
		/// </summary>
		protected abstract void ThreadMethod();

		/// <summary>
		/// Der Name des Threads oder <see langword="null"/>
		/// 
		/// Abgeleitete Klassen müssen die <see cref="ThreadName"/> überschreiben und stattdessen den erwünschten
		/// Namen des Threads angeben.
		/// </summary>
		protected virtual string ThreadName
		{
			get {return null;}
		}

		/// <summary>
		/// Gibt den Wert zurück, der angibt, ob der Thread als Hintergrundthread laufen soll.
		/// </summary>
		/// <value><see langword="true"/> falls der Thread als Hintergrundthread laufen soll, ansonsten <see langword="false"/>.</value>
		/// <remarks>
		/// Abgeleitete Klassen müssen die <see cref="IsBackground"/> überschreiben und stattdessen den gewünschten Wert zurückgeben.
		/// </remarks>
		protected virtual bool IsBackground
		{
			get {return false;}
		}

		/// <summary>
		/// Gibt den Wert zurück, der angibt, ob der Thread weiterarbeiten soll; false, sobald Stop aufgerufen wurde.
		/// </summary>
		protected bool Enabled
		{
			get {return !m_StopRequested;}
		}

		/// <summary>
		/// Prüft, ob der Thread weiterarbeiten soll. Als Default wird eine Zeitspanne von 1 Sekunde verwendet.
		/// </summary>
		/// <returns>
		/// <see langword="true"/>, wenn der Thread weiterarbeiten soll, ansonsten <see langword="false"/>.
		/// </returns>
		protected bool CheckState()
		{
			return CheckState( TimeSpan.FromSeconds( 1));
		}

		/// <summary>
		/// Prüft, ob der Thread weiterarbeiten soll.
		/// </summary>
		/// <param name="stateChangeWaitTime">Zeitspanne, um auf den Wechsel von Suspend- zu Resume-State zu warten.</param>
		/// <returns>
		/// <see langword="true"/>, wenn der Thread weiterarbeiten soll, ansonsten <see langword="false"/>.
		/// </returns>
		protected bool CheckState( TimeSpan stateChangeWaitTime)
		{
			int indexTriggeredEvent;
			return CheckState( stateChangeWaitTime, new NativeEvent[]{}, out indexTriggeredEvent);
		}

		/// <summary>
		/// Prüft, ob der Thread weiterarbeiten soll.
		/// </summary>
		/// <param name="stateChangeWaitTime">Zeitspanne, um auf den Wechsel von Suspend- zu Resume-State zu warten.</param>
		/// <param name="additionalEvents">Zusätzliche Ereignisse, auf die gewartet werden soll.</param>
		/// <returns>
		/// <see langword="true"/>, wenn der Thread weiterarbeiten soll, ansonsten <see langword="false"/>.
		/// </returns>
		protected bool CheckState( TimeSpan stateChangeWaitTime, NativeEvent[] additionalEvents)
		{
			int indexTriggeredEvent;
			return CheckState( stateChangeWaitTime, additionalEvents, out indexTriggeredEvent);
		}

		/// <summary>
		/// Prüft, ob der Thread weiterarbeiten soll.
		/// </summary>
		/// <param name="stateChangeWaitTime">Zeitspanne, um auf den Wechsel von Suspend- zu Resume-State zu warten.</param>
		/// <param name="additionalEvents">Zusätzliche Ereignisse, auf die gewartet werden soll.</param>
		/// <returns>
		/// <see langword="true"/>, wenn der Thread weiterarbeiten soll, ansonsten <see langword="false"/>.
		/// </returns>
		protected bool CheckState( TimeSpan stateChangeWaitTime, NativeEvent[] additionalEvents, out int indexTriggeredEvent)
		{
			if ( null == additionalEvents)
			{
				throw new ArgumentNullException( "additionalEvents", "Ungültige Events");
			}

			// Stays -1 unless one of the additional events woke the wait.
			indexTriggeredEvent = -1;

// Überprüfung, ob der Thread eine Pausierung erhalten hat und falls ja, auf ein
// Wiederanwerfen zu warten.
			NativeEvent[] waitEvents = new NativeEvent[2 + additionalEvents.Length];
			waitEvents[ 0] = m_ThreadShutdownEvent;
			waitEvents[ 1] = m_ThreadSuspendEvent;
			Array.Copy( additionalEvents, 0, waitEvents, 2, additionalEvents.Length);
			while( true)
			{
				int waitEvent = NativeEvent.WaitAny( waitEvents, stateChangeWaitTime);
				if ( waitEvent == NativeEvent.WaitTimeout)
				{
					return true;
				}
				else if ( waitEvent == 0)
				{
					return false;
				}
				else if ( waitEvent == 1)
				{
					// Signals a waiting Suspend caller, then parks until Resume or Stop sets the
					// resume event.
					m_ThreadSuspendedEvent.Set();
					m_ThreadResumeEvent.WaitOne();
					m_ThreadSuspendedEvent.Reset();
// Die Thread-Anhaltezeit ist um, deswegen gibt es kein Halten des Threads mehr.
					stateChangeWaitTime = TimeSpan.Zero;
				}
				else if ( 2 <= waitEvent && waitEvent < waitEvents.Length)
				{
					// Maps back to the caller's array, e.g. waitEvents index 3 becomes additional
					// index 1.
					indexTriggeredEvent = waitEvent - 2;
					return true;
				}
				else
				{
					break;
				}
			}

			return false;
		}
		#endregion


		#region Private Members

		/// <summary>
		/// Threadproc, welche die öffentliche <see cref="ThreadMethod"/> kapselt.
		/// </summary>
		private void ThreadMethodInternal()
		{
			// Taken before the work: Stop closes and clears the field right after an abort.
			NativeEvent abortedEvent = m_ThreadAbortedEvent;
			try
			{
				// Released first so Start can return; exceptions from ThreadMethod are swallowed
				// and the aborted event is always set in finally, so Stop and Suspend never wait
				// forever.
				m_ThreadStartedEvent.Set();
				ThreadMethod();
			}
			catch(Exception)
			{
			}
			finally
			{
				abortedEvent.Set();
				m_ThreadFinished = true;
			}
		}
		#endregion
	} // class
} // namespace
