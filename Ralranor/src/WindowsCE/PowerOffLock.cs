using System;
using System.Diagnostics;
using Ralranor.Native;


namespace Ralranor.WindowsCE
{
	/// <summary>
	/// Blockiert Abschaltungen mit der Kombination aus später auslösendem On/Off-Schalter und Batteriwechsel.
	/// </summary>
	public sealed class PowerOffLock : IDisposable
	{
		#region public fields

		/// <summary>
		/// Name der System-Semaphore, welche das Abschalten sperrt.
		/// </summary>
		public const string PowerOffSemaphoreName = "SYSLOCK_PWROFF";

		#endregion


		#region private fields

		private IntPtr m_Semaphore = IntPtr.Zero;
		private bool m_Acquired = false;
		private bool m_Disposed = false;
		private string m_Caller;
		private Ralranor.Log.ILogger m_Logger;

		#endregion




		private Ralranor.Log.ILogger Logger
		{
			get 
			{
				if ( m_Logger == null)
				{
					m_Logger = new Ralranor.Log.LogNull();
				}
				return m_Logger;
			}
		}


		/// <summary>
		/// Initialisiert eine neue Instanz.
		/// </summary>
		public PowerOffLock( string caller) : this( caller, new Ralranor.Log.LogNull())
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz.
		/// </summary>
		public PowerOffLock( string caller, Ralranor.Log.ILogger logger)
		{
			m_Caller = caller;
			m_Logger = logger;

			Logger.AddFormat( Ralranor.Log.LogLevel.Debug, "acquiring ({0})", "PowerOffLock.ctor", caller);
			
			// Named system semaphore with a count of one; holding it blocks power-off while this
			// instance lives.
			m_Semaphore = WinApi.CreateSemaphore( IntPtr.Zero, 1, 1, PowerOffSemaphoreName);
			if ( m_Semaphore != IntPtr.Zero)
			{
				// Waits without limit, so the constructor blocks while another holder keeps the
				// lock; only a WAIT_OBJECT_0 result counts as acquired.
				m_Acquired = ( WinApi.WaitForSingleObject( m_Semaphore, Win32.INFINITE) == Win32.WAIT_OBJECT_0);
			}

			if ( m_Acquired)
			{
				Logger.AddFormat( Ralranor.Log.LogLevel.Debug, "acquired ({0})", "PowerOffLock.ctor", caller);
			}
			else
			{
				Logger.AddFormat( Ralranor.Log.LogLevel.Error, "acquiring failed ({0})", "PowerOffLock.ctor", caller);
			}
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~PowerOffLock()
		{
			Dispose( false);
		}

		private void Dispose( bool disposing)
		{
			if ( !m_Disposed)
			{
				if ( m_Semaphore != IntPtr.Zero)
				{
					// Released only if it was acquired, so a failed acquire does not raise the
					// count above its maximum.
					if ( m_Acquired)
					{
						Logger.AddFormat( Ralranor.Log.LogLevel.Debug, "releasing ({0})", "PowerOffLock.Dispose", m_Caller);
						int previousCount = 0;
						WinApi.ReleaseSemaphore( m_Semaphore, 1, ref previousCount);
					}
					WinApi.CloseHandle( m_Semaphore);
				}
				// Guards against releasing twice when Dispose runs after the finalizer path or is
				// called again.
				m_Disposed = true;
			}
		}

		/// <summary>
		/// Gibt die von der Instanz belegten Ressourcen frei.
		/// </summary>
		public void Dispose()
		{
			Dispose( true);
			GC.SuppressFinalize( this);
		}

	} // class
} // namespace
