using System;
using System.IO;
using System.Text;
using Ralranor.Io;

namespace Ralranor.Log
{
	/// <summary>
	/// Implementiert einen Log-Provider für die Datei.
	/// </summary>
	public class LogFile : LoggerSkeleton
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
		/// Initialisiert eine neue Instanz der Klasse LogFile.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		public LogFile(string filename)
			: this(filename, true)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFile.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		public LogFile(string filename, bool append)
			: base(LogLevel.Debug)
		{
			m_Filename = filename;
			m_Append = append;
			// With append false, an existing file is deleted once here. Later writes always append
			// to it.
			if (!m_Append && FileEx.Exists(filename))
			{
				FileEx.Delete(filename);
			}
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFile.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogFile(string filename, LogLevel minimumLevel)
			: this(filename, true, minimumLevel)
		{
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der Klasse LogFile.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		/// <param name="append">Der Wert, der angibt, dass angehängt werden soll.</param>
		/// <param name="minimumLevel">Das minimale Level.</param>
		public LogFile(string filename, bool append, LogLevel minimumLevel)
			: base(minimumLevel)
		{
			m_Filename = filename;
			m_Append = append;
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
		/// Setzt den Dateinamen.
		/// </summary>
		/// <param name="filename">Der Dateiname.</param>
		internal void SetFilename(string filename)
		{
			// The same deletion rule applies to the new name, so with append false, switching to
			// an existing file deletes it.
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
			// The file is opened, appended to and closed for every message. No handle is held
			// between writes, and a changed file name takes effect on the next message. Text is
			// written in code page 1252.
			using (StreamWriter stream = new StreamWriter(new FileStreamEx(Filename, FileMode.Append), Encoding.GetEncoding(1252)))
			{
				stream.WriteLine(LogUtilities.FormatMessage(level, message, source, time));
			}
		}
	}
}
