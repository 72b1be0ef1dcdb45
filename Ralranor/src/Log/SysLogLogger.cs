using System;
using System.Net.Sockets;
using System.Text;
using Ralranor.Infrastructure;

namespace Ralranor.Log
{
	/// <summary>
	/// Repräsentiert einen Logger, der Nachrichten an einen SysLog-Daemon sendet.
	/// </summary>
	/// <remarks>Siehe auch RFC 3164.</remarks>
	public class SysLogLogger : LoggerSkeleton, IDisposable
	{
		/// <summary>
		/// Log-Facilities.
		/// </summary>
		private enum SyslogFacility
		{
			Kernel = 0,
			User = 1,
			Mail = 2,
			Daemons = 3,
			Authorization = 4,
			Syslog = 5,
			Printer = 6,
			News = 7,
			Uucp = 8,
			Clock = 9,
			Authorization2 = 10,
			Ftp = 11,
			Ntp = 12,
			Audit = 13,
			Alert = 14,
			Clock2 = 15,
			Local0 = 16,
			Local1 = 17,
			Local2 = 18,
			Local3 = 19,
			Local4 = 20,
			Local5 = 21,
			Local6 = 22,
			Local7 = 23
		};

		/// <summary>
		/// Log-Dringlichkeiten.
		/// </summary>
		private enum SyslogSeverity
		{
			Emergency = 0,
			Alert = 1,
			Critical = 2,
			Error = 3,
			Warning = 4,
			Notice = 5,
			Informational = 6,
			Debug = 7
		}

		/// <summary>
		/// Default-Port.
		/// </summary>
		private const int DefaultSysLogPort = 514;

		/// <summary>
		/// Der UDP-Client, sobald der Logger konfiguriert ist.
		/// </summary>
		private UdpClient m_Client;

		/// <summary>
		/// Ist true wenn Disposed.
		/// </summary>
		private bool m_Disposed;

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse SysLogLogger.
		/// </summary>
		public SysLogLogger()
		{
		}

		/// <summary>
		/// Beendet eine Instanz der Klasse <see cref="SysLogLogger"/>.
		/// </summary>
		~SysLogLogger()
		{
			// The finalizer path only marks the instance disposed. The socket is released only
			// through Dispose or Close.
			Dispose(false);
		}

		/// <summary>
		/// Konfiguriert den Logger für einen Host am Default-Port.
		/// </summary>
		/// <param name="host">Der Host.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="host"/> ist <c>null</c>.
		/// </exception>
		/// <exception cref="SocketException">
		/// Beim <see cref="UdpClient"/> gibt es einen Fehler beim Zugriff auf den Socket.
		/// </exception>
		public void Configure(string host)
		{
			this.Configure(host, DefaultSysLogPort);
		}

		/// <summary>
		/// Konfiguriert den Logger für einen Host und einen Port.
		/// </summary>
		/// <param name="host">Der Host.</param>
		/// <param name="port">Der Port.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="host"/> ist <c>null</c>.
		/// </exception>
		/// <exception cref="SocketException">
		/// Beim <see cref="UdpClient"/> gibt es einen Fehler beim Zugriff auf den Socket.
		/// </exception>
		public void Configure(string host, int port)
		{
			lock (InstanceLock)
			{
				// Checked inside the lock and before the old client is closed, so a null host
				// leaves the current configuration intact.
				Ensure.ArgumentNotNull(host, "host");

				// Any previous client is closed first, under the lock, so reconfiguring never
				// leaves a socket open or races a send.
				this.OnClose();

				this.m_Client = new UdpClient(host, port);
			}
		}

		/// <summary>
		/// Schreibt eine Meldung in den SysLog.
		/// </summary>
		/// <param name="level">Das SysLog-Level.</param>
		/// <param name="forced">Der Wert, der angibt, dass der Logeintrag unbedingt durchgeführt werden soll.</param>
		/// <param name="message">Die Logmeldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="time">Der Zeitpunkt des Logeintrags.</param>
		protected override void OnWrite(LogLevel level, bool forced, string message, string source, DateTime time)
		{
			// Until Configure succeeds, messages are dropped silently.
			if (this.m_Client != null)
			{
				// Example: level Info from source "Svc" gives "<14>MMM dd HH:mm:ss Svc: ", that is
				// facility User 1 times 8 plus severity 6. A null source becomes empty.
				string header = string.Format(
					"<{0}>{1} {2}: ",
					GetPriority(SyslogFacility.User, GetSeverity(level)),
					time.ToString("MMM dd HH:mm:ss"),
					source ?? "");

				// The packet must not have a trailing carriage return (ASCII 13)
				byte[] packet = ArrayEx.Concat(
					Encoding.ASCII.GetBytes(header),
					Encoding.GetEncoding(1252).GetBytes(message));
				// UDP gives no delivery guarantee, and send errors are swallowed by the base
				// class.
				this.m_Client.Send(packet, packet.Length);
			}
		}

		/// <summary>
		/// Schließt den Logger.
		/// </summary>
		protected override void OnClose()
		{
			if (this.m_Client != null)
			{
				this.m_Client.Close();
				this.m_Client = null;
			}
		}

		/// <summary>
		/// Berechnet die SysLog-Dringlichkeit aus dem LogLevel.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <returns>Die SysLog-Dringlichkeit.</returns>
		private static SyslogSeverity GetSeverity(LogLevel level)
		{
			// Maps Error to 3, Warning to 4, Info to 6 and Debug to 7. No other severities are
			// produced.
			if (level >= LogLevel.Error)
			{
				return SyslogSeverity.Error;
			}
			else if (level >= LogLevel.Warning)
			{
				return SyslogSeverity.Warning;
			}
			else if (level >= LogLevel.Info)
			{
				return SyslogSeverity.Informational;
			}
			else
			{
				return SyslogSeverity.Debug;
			}
		}

		/// <summary>
		/// Berechnet die SysLog-Priorität aus einer SysLog-Facility und einer SysLog-Dringlichkeit.
		/// </summary>
		/// <param name="facility">Die SysLog-Facility.</param>
		/// <param name="severity">Die SysLog-Dringlichkeit.</param>
		/// <returns>Die SysLog-Priorität.</returns>
		private static int GetPriority(SyslogFacility facility, SyslogSeverity severity)
		{
			// Priority is facility * 8 + severity, so values range from 0 to 191.
			return ((int)facility) * 8 + ((int)severity);
		}

		/// <summary>
		/// Gibt verwalteten Ressourcen und optional auch nicht verwaltete Ressourcen frei.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> zum Freigeben von verwalteten und nicht verwalteten Ressourcen; <c>false</c> zum Freigeben von nur nicht verwalteten Ressourcen.
		/// </param>
		private void Dispose(bool disposing)
		{
			// m_Disposed makes repeated Dispose calls no-ops.
			if (!this.m_Disposed)
			{
				if (disposing)
				{
					this.Close();
				}
				this.m_Disposed = true;
			}
		}

		#region IDisposable-Member

		/// <summary>
		/// Gibt die von dem <see cref="SysLogLogger"/> verwendeten Ressourcen frei.
		/// </summary>
		public void Dispose()
		{
			// Closes through Close, which takes the instance lock like any write.
			this.Dispose(true);
			// an GC weitermelden,
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
