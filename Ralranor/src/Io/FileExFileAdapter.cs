using System;
using System.IO;

using Ralranor.Log;

namespace Ralranor.Io
{
	/// <summary>
	/// Eine Datei
	/// </summary>
	public sealed class FileExFileAdapter : IFile
	{
		/// <summary>
		/// Full path as passed in; never changed after construction.
		/// </summary>
		private string m_Name;
		/// <summary>
		/// When set, existence checks and copy sources go through this decorator instead of this
		/// instance.
		/// </summary>
		private IFile m_ProxyImplementation;
		private ILogger m_Logger; 

		/// <summary>
		/// Erstellt eine neue Datei
		/// </summary>
		/// <param name="logger">ein Logger</param>
		/// <param name="name">der Name</param>
		public FileExFileAdapter( ILogger logger, string name )
		{
			if ( name == null ) throw new ArgumentNullException( "name", "Ungültiger Dateiname" );
			// Only empty names are rejected; blank or invalid names fail later in FileEx and get
			// logged.
			if ( name.Length <= 0 ) throw new ArgumentException( "Ungültiger Dateiname" );
			m_Logger = logger;
			m_Name = name;
		}

		/// <summary>
		/// Erstellt eine neue Datei
		/// </summary>
		/// <param name="name">der Name</param>
		public FileExFileAdapter( string name ) : this( null, name )
		{
		}

		private ILogger Logger
		{
			get
			{
				// Created on first use so callers without a logger need no null checks.
				if ( m_Logger == null )
					m_Logger = new LogNull();
				return m_Logger;
			}
		}

		/// <summary>
		/// Erstellt die textuelle Repräsentation
		/// </summary>
		/// <returns>die textuelle Repräsentation</returns>
		public override string ToString()
		{
			return Name;
		}

		private IFile GetProxyImplementation()
		{
			// Without a decorator the adapter acts as its own implementation.
			if ( m_ProxyImplementation == null )
				return this;
			return m_ProxyImplementation;
		}

		private static string FormatException(Exception ex)
		{
			return ex.ToString();
		}

		#region IFile Members

		/// <summary>
		/// Die effektiver Implementation oder die eigne Implementation.
		/// </summary>
		public IFile EffectiveImplementation
		{
			// Always this instance, even with a decorator set, so Rename can detect a
			// FileEx-backed target.
			get { return this; }
		}


		/// <summary>
		/// setzt die Proxi-Implementation
		/// </summary>
		/// <remarks>eine Proxi-Implementation ist ein Decorator.</remarks>
		public IFile ProxyImplementation
		{
			set { m_ProxyImplementation = value; }
		}


		/// <summary>
		/// Liefert den vollständigen Pfad-Dateinamen.
		/// </summary>
		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>
		/// Liefert den Dateinamen ohne Pfad.
		/// </summary>
		/// <remarks>
		/// Ein Dateiname ohne Pfad ist auch gültig im Kontext des konstruierenden IFileFactory.
		/// </remarks>
		public string NameWithoutPath
		{
			get { return Path.GetFileName( m_Name ); }
		}

		/// <summary>
		/// Prüft, ob eine Datei bzw. ein Verzeichnissen existiert.
		/// </summary>
		/// <returns>true wenn die Datei existiert, sonst false</returns>
		/// <remarks>Im Fehlerfall wird false zurückgegeben.</remarks>	
		public bool Exists()
		{
			// Every exception, including access errors, is reported as "does not exist".
			try
			{
				return FileEx.Exists( Name );
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Liefert die Dateigröße in Bytes.
		/// </summary>
		/// <param name="size">die Dateigröße</param>
		/// <returns>true Abfrage erfolgreich, sonst false</returns>
		/// <remarks>Im Fehlerfall ist size = -1 (ungültig).</remarks>	
		public bool GetSize( out long size )
		{
			bool ok = true;
			// -1 marks an unknown size whenever ok is false.
			size = -1;
			try
			{
				// The existence check goes through the decorator, so a decorator can make the file
				// appear missing.
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					size = new FileInfoEx(Name).Length;
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme bei der Abfrage der Größe von <{0}>:\r\n{1}",
					"FileExFileAdapter.GetSize", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Liefert die Zeit der Erstellung.
		/// </summary>
		/// <param name="time">Erstellungszeit in Lokalzeit</param>
		/// <returns>true Abfrage erfolgreich, sonst false</returns>
		public bool GetCreationTime( out DateTime time )
		{
			bool ok = true;
			// DateTime.MinValue marks an unknown time whenever ok is false.
			time = DateTime.MinValue;
			try
			{
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					time = FileEx.GetCreationTime(Name);
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme bei der Abfrage der Erstellungszeit von <{0}>:\r\n{1}",
					"FileExFileAdapter.GetCreationTime", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Setzt die Zeit der Erstellung.
		/// </summary>
		/// <param name="time">Erstellungszeit in Lokalzeit</param>
		/// <returns>true Setzen erfolgreich, sonst false</returns>
		public bool SetCreationTime( DateTime time )
		{
			bool ok = true;
			try
			{
				// A missing file returns false without a log entry; only exceptions are logged.
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					FileEx.SetCreationTime(Name, time);
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Setzen der Erstellungszeit von <{0}>:\r\n{1}",
					"FileExFileAdapter.SetCreationTime", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Liefert die Zeit des letzten Zugriffes, der eine Veränderung erzeugt hat.
		/// </summary>
		/// <param name="time">Änderungszeit in Lokalzeit</param>
		/// <returns>true Abfrage erfolgreich, sonst false</returns>
		public bool GetLastWriteTime( out DateTime time )
		{
			bool ok = true;
			time = DateTime.MinValue;
			try
			{
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					time = FileEx.GetLastWriteTime(Name);
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme bei der Abfrage der Änderungszeit von <{0}>:\r\n{1}",
					"FileExFileAdapter.GetLastWriteTime", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Setzt die Zeit des letzten Zugriffes, der eine Veränderung erzeugt hat.
		/// </summary>
		/// <param name="time">Änderungszeit in Lokalzeit</param>
		/// <returns>true Setzen erfolgreich, sonst false</returns>
		public bool SetLastWriteTime( DateTime time )
		{
			bool ok = true;
			try
			{
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					FileEx.SetLastWriteTime(Name, time);
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Setzen der Änderungszeit von <{0}>:\r\n{1}",
					"FileExFileAdapter.SetLastWriteTime", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Liefert die Zeit des letzten Zugriffs.
		/// </summary>
		/// <param name="time">Zugriffszeit in Lokalzeit</param>
		/// <returns>true Abfrage erfolgreich, sonst false</returns>
		public bool GetLastAccessTime( out DateTime time )
		{
			bool ok = true;
			time = DateTime.MinValue;
			try
			{
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					time = FileEx.GetLastAccessTime(Name);
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme bei der Abfrage der Zugriffszeit von <{0}>:\r\n{1}",
					"FileExFileAdapter.GetLastAccessTime", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Setzt die Zeit des letzten Zugriffs.
		/// </summary>
		/// <param name="time">Zugriffszeit in Lokalzeit</param>
		/// <returns>true Setzen erfolgreich, sonst false</returns>
		public bool SetLastAccessTime( DateTime time )
		{
			bool ok = true;
			try
			{
				ok = ok && GetProxyImplementation().Exists();
				if (ok)
				{
					FileEx.SetLastAccessTime(Name, time);
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Setzen der Zugriffszeit von <{0}>:\r\n{1}",
					"FileExFileAdapter.SetLastAccessTime", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Kopiert die aktuelle Datei zur übergebenen Datei.
		/// </summary>
		/// <param name="destinationFile">Zieldatei</param>
		/// <param name="progressVisitor">ein Fortschritts-Besucher</param>
		/// <returns>true Kopie erfolgreich, sonst false</returns>
		public bool CopyTo(IFile destinationFile, IFileOperationProgressVisitor progressVisitor)
		{
			CopyResultDetails copyResultDetails;
			return CopyTo( destinationFile, progressVisitor, out copyResultDetails );
		}

		/// <summary>
		/// Kopiert die aktuelle Datei zur übergebenen Datei und
		/// liefert dessen Ergebniss detailiert mit.
		/// </summary>
		/// <param name="destinationFile">Zieldatei</param>
		/// <param name="progressVisitor">ein Fortschritts-Besucher</param>
		/// <param name="resultDetails">das Kopier-Ergebnis (detailiert)</param>
		/// <returns>true Kopie erfolgreich, sonst false</returns>
		public bool CopyTo( IFile destinationFile, IFileOperationProgressVisitor progressVisitor,
			out CopyResultDetails resultDetails )
		{
			// The visitor is wrapped before use; null stays possible, as Rename passes null.
			IFileOperationProgressVisitor secProgressVisitor = ProgressVisitorSecurityFacade
				.CreateIfRequiered( progressVisitor );
			return FileHelper.CopyTo( Logger, GetProxyImplementation(), destinationFile, secProgressVisitor,
				out resultDetails );
		}

		/// <summary>
		/// Kopiert den übergebenen Stream in die aktuelle Datei.
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="progressVisitor">ein Fortschritts-Besucher</param>
		/// <returns>true Kopie erfolgreich, sonst false</returns>
		/// <remarks>Eine noch existierende Datei wird überschrieben.</remarks>
		public bool CopyFrom( Stream stream, IFileOperationProgressVisitor progressVisitor )
		{
			CopyResultDetails copyResultDetails;
			return CopyFrom( stream, progressVisitor, out copyResultDetails );
		}

		/// <summary>
		/// Kopiert den übergebenen Stream in die aktuelle Datei und
		/// liefert dessen Ergebniss detailiert mit.
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="progressVisitor">ein Fortschritts-Besucher</param>
		/// <param name="resultDetails">das Kopier-Ergebnis (detailiert)</param>
		/// <returns>true Kopie erfolgreich, sonst false</returns>
		/// <remarks>Eine noch existierende Datei wird überschrieben.</remarks>
		public bool CopyFrom( Stream stream, IFileOperationProgressVisitor progressVisitor,
			out CopyResultDetails resultDetails )
		{
			return FileHelper.CopyFrom( Logger, GetProxyImplementation(), stream,
				ProgressVisitorSecurityFacade.CreateIfRequiered(progressVisitor), out resultDetails );
		}

		/// <summary>
		/// Vergleicht den Inhalt der aktuellen Datei mit dem Inhalt der übergebenen Datei
		/// </summary>
		/// <param name="sourceFile">die zu vergleichende Datei</param>
		/// <param name="progressVisitor">ein Fortschritts-Besucher</param>
		/// <param name="contentIsEqual">true wenn Inhalte gleich sind</param>
		/// <returns>true Vergleiche erfolgreich, sonst false</returns>
		public bool CompareContent( IFile sourceFile, IFileOperationProgressVisitor progressVisitor,
			out bool contentIsEqual )
		{
			CompareContentResultDetails resultDetails;
			return CompareContent(sourceFile, progressVisitor, out contentIsEqual, out resultDetails);
		}

		/// <summary>
		/// Vergleicht den Inhalt der aktuellen Datei mit dem Inhalt der übergebenen Datei.
		/// Liefert dessen Ergebniss detailiert mit.
		/// </summary>
		/// <param name="sourceFile">die zu vergleichende Datei</param>
		/// <param name="progressVisitor">ein Fortschritts-Besucher</param>
		/// <param name="contentIsEqual">true wenn Inhalte gleich sind</param>
		/// <param name="resultDetails">das Vergleichs-Ergebnis (detailiert)</param>
		/// <returns>true Vergleiche erfolgreich, sonst false</returns>
		public bool CompareContent( IFile sourceFile, IFileOperationProgressVisitor progressVisitor,
			out bool contentIsEqual, out CompareContentResultDetails resultDetails )
		{
			// mache einige Checks
			if ( sourceFile == null )
				throw new ArgumentNullException( "sourceFile", "Ungültige Quelldatei" );

			// initialisiere einige Returns
			resultDetails = CompareContentResultDetails.Ok;
			bool ok = true;

			// wenn die Namen gleich sind, nichts machen
			if ( Name.Equals(sourceFile.Name) )
			{
				contentIsEqual = true;
			}
			else
			{
				// vergleiche die Inhalte
				ok = FileHelper.CompareContentParallel( Logger, GetProxyImplementation(), sourceFile,
					ProgressVisitorSecurityFacade.CreateIfRequiered(progressVisitor), out contentIsEqual,
					out resultDetails );
			}
			return ok;
		}

		/// <summary>
		/// Benennt die Datei um.
		/// </summary>
		/// <param name="destinationFile">Zieldatei</param>
		/// <returns>true Die Datei wurde erfolgreich umbenannt</returns>
		public bool Rename( IFile destinationFile )
		{
			if ( destinationFile == null )
				throw new ArgumentNullException( "destinationFile", "Ungültige Zieldatei" );

			bool ok = true;
			try
			{
				// Always true after the null check above.
				if (destinationFile != null)
				{
					// Both sides backed by FileEx allow a native move; any other target is copied
					// and the source deleted.
					if (destinationFile.EffectiveImplementation is FileExFileAdapter)
					{
						FileEx.Move(Name, destinationFile.Name);
					}
					else
					{
						CopyResultDetails resultDetails;
						ok = ok && FileHelper.CopyTo( Logger, GetProxyImplementation(), destinationFile, null,
							out resultDetails );
						// The source is deleted only after a copy reports success, so a failed
						// copy keeps the original.
						if ( ok )
							ok = GetProxyImplementation().Delete();
					}
				}
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Umbenennen von <{0}>:\r\n{1}",
					"FileExFileAdapter.Rename", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Löscht die Datei. Löschen eines Verzeichnisses wird nicht unterstützt.
		/// </summary>
		/// <returns>true Die Datei wurde erfolgreich gelöscht.</returns>
		public bool Delete()
		{
			bool ok = true;
			try
			{
				// A missing file does not fail, since FileEx.Delete swallows
				// FileNotFoundException.
				FileEx.Delete(Name);
			}
			catch (Exception ex)
			{
				ok = false;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Löschen von <{0}>:\r\n{1}",
					"FileExFileAdapter.Delete", this, FormatException(ex));
			}
			return ok;
		}

		/// <summary>
		/// Erstellt die Datei.
		/// </summary>
		/// <returns>Stream</returns>
		public Stream Create()
		{
			Stream stream;
			try
			{
				// Uses FileEx.Open, not FileEx.Create, so the read-only check in FileEx.Create is
				// not applied.
				stream = FileEx.Open( Name, FileMode.Create );
			}
			catch (Exception ex)
			{
				// Callers must check for null; the failure is only logged.
				stream = null;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Erstellen von <{0}>:\r\n{1}",
					"FileExFileAdapter.Create", this, FormatException(ex));
			}
			return stream;
		}

		/// <summary>
		/// Öffnet die Datei.
		/// </summary>
		/// <returns>Stream</returns>
		public Stream Open()
		{
			Stream stream;
			try
			{
				// Open returns an exclusive ReadWrite stream, so read-only files fail here and are
				// logged.
				stream = FileEx.Open( Name, FileMode.Open );
			}
			catch (Exception ex)
			{
				stream = null;

				Logger.AddFormat(LogLevel.Error, "Ausnahme beim Öffnen von <{0}>:\r\n{1}",
					"FileExFileAdapter.Open", this, FormatException(ex));
			}
			return stream;
		}

		#endregion
	}
}
