using System;
using System.IO;
using System.Text;
using Ralranor.Infrastructure;
using Ralranor.Io;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Log-Provider für die Datei, der Fehlermeldungen solange speichert, bis Infomeldungen oder Warnings logged werden.
	/// </summary>
	public class LogFileStore : LoggerSkeleton
	{
		/// <summary>
		/// Der Dateiname.
		/// </summary>
		private string m_Filename;

		/// <summary>
		/// Der Wert, der angibt, dass angehängt werden soll.
		/// </summary>
		private bool m_Append;

		/// <summary>
		/// Die Puffergröße.
		/// </summary>
		private int m_BufferSize;

		/// <summary>
		/// Die LogMessages.
		/// </summary>
		private LogMessageCollection m_LogMessages;

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileStore.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		public LogFileStore(string filename)
			: this(filename, true)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileStore.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		public LogFileStore(string filename, bool append)
			: base(LogLevel.Debug)
		{
			m_Filename = filename;
			m_Append = append;
			// Without an explicit size, the buffer holds up to 10 messages.
			m_BufferSize = 10;
			if (!m_Append && FileEx.Exists(filename))
			{
				FileEx.Delete(filename);
			}
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileStore.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogFileStore(string filename, LogLevel minimumLevel)
			: this(filename, true, minimumLevel, 10)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileStore.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogFileStore(string filename, bool append, LogLevel minimumLevel)
			: this(filename, append, minimumLevel, 10)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFileStore.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		/// <param name="bufferSize">Die Puffergröße.</param>
		public LogFileStore(string filename, bool append, LogLevel minimumLevel, int bufferSize)
			: base(minimumLevel)
		{
			m_Filename = filename;
			m_Append = append;
			m_BufferSize = bufferSize;
			if (!m_Append && FileEx.Exists(filename))
			{
				FileEx.Delete(filename);
			}
		}

		/// <summary>
		/// Gibt den Dateinamen zurück.
		/// </summary>
		public string Filename
		{
			get
			{
				return m_Filename;
			}
		}

		/// <summary>
		/// Gibt die Puffergröße zurück.
		/// </summary>
		public int BufferSize
		{
			get
			{
				return m_BufferSize;
			}
		}

		/// <summary>
		/// Gibt die LogMessages zurück.
		/// </summary>
		private LogMessageCollection LogMessages
		{
			get
			{
				if (m_LogMessages == null)
				{
					m_LogMessages = new LogMessageCollection();
				}
				return m_LogMessages;
			}
		}

		/// <summary>
		/// Gibt den Wert zurück, der angibt, dass der Logger alle Aufrufe unabhängig vom MinimumLevel an OnWrite(LogLevel, bool, string, string, DateTime) weitergibt.
		/// </summary>
		protected override bool PassThrough
		{
			get
			{
				// Always true, so messages below MinimumLevel still reach OnWrite and are buffered
				// instead of dropped.
				return true;
			}
		}

		/// <summary>
		/// Setzt den Dateinamen.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		internal void SetFilename(string filename)
		{
			m_Filename = filename;
			if (!m_Append && FileEx.Exists(filename))
			{
				FileEx.Delete(filename);
			}
		}

		/// <summary>
		/// Löst bei einem Schreibzugriff auf den Logger einen Schreibzugriff im Ableiternden aus.
		/// </summary>
		/// <param name="level">Das LogLevel.</param>
		/// <param name="forced">Der Wert, der angibt, dass der Aufruf nicht vom MinimumLevel abhängig ist.</param>
		/// <param name="message">Die Meldung.</param>
		/// <param name="source">Die Quelle.</param>
		/// <param name="time">Der Zeitpunkt.</param>
		protected override void OnWrite(LogLevel level, bool forced, string message, string source, DateTime time)
		{
			if (forced || MinimumLevel <= level)
			{
				using (StreamWriter w = new StreamWriter(new FileStreamEx(Filename, FileMode.Append), Encoding.GetEncoding(1252)))
				{
					// A message at or above MinimumLevel first flushes the buffered lower-level
					// messages as an indented block between the markers, then clears the buffer.
					// Example: with minimum Warning and buffer size 10, twelve Debug messages
					// followed by a Warning write the last ten Debug lines, then the Warning.
					if (MinimumLevel <= level && LogMessages.Count > 0)
					{
						w.WriteLine("   >>>START AUFZEICHNUNG>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
						foreach (LogMessage logMessage in LogMessages)
						{
							w.WriteLine("   " + LogUtilities.FormatMessage(logMessage.Level, logMessage.Text, logMessage.Source, logMessage.Time));
						}
						w.WriteLine("   <<<ENDE AUFZEICHNUNG<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");
						LogMessages.Clear();
					}
					w.WriteLine(LogUtilities.FormatMessage(level, message, source, time));
					// A forced message below MinimumLevel is written at once and also kept in the
					// buffer.
					if (MinimumLevel > level)
					{
						LogMessages.Add(new LogMessage(DateTime.Now, level, forced, source, message));
					}
				}
			}
			else
			{
				// A null source or text makes the LogMessage constructor throw. The base class
				// swallows the exception and the message is lost.
				LogMessages.Add(new LogMessage(DateTime.Now, level, forced, source, message));
			}

			// At most one message is added per call, so removing the oldest one keeps the count at
			// BufferSize. A size of zero or less means no limit.
			if (LogMessages.Count > BufferSize && BufferSize > 0)
			{
				LogMessages.RemoveAt(0);
			}
		}
	}
}
