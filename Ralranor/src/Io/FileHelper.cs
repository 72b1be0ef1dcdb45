using System;
using System.Collections;
using System.IO;

using Ralranor.Log;
using Ralranor.Security.Cryptography;

namespace Ralranor.Io
{
	#region Class FileHelper
	/// <summary>
	/// Hilfsklasse für Dateioperationen.
	/// </summary>
	public sealed class FileHelper
	{
		/// <summary>
		/// Die Standardpuffergröße in Byte.
		/// </summary>
		internal const int DefaultBufferSize = 32768;

		/// <summary>
		/// Kopiert den Inhalt einer Datei in eine andere.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="sourceFile">Die Quelldatei.</param>
		/// <param name="destinationFile">Die Zieldatei.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <param name="resultDetails">Das erweiterte Ergebnis der Operation.</param>
		/// <returns>True, wenn die Datei erfolgreich kopiert wurde.</returns>
		public static bool CopyTo(
			ILogger logger,
			IFile sourceFile,
			IFile destinationFile,
			IFileOperationProgressVisitor progressVisitor,
			out CopyResultDetails resultDetails)
		{
			// Passes null for both factory lists, so the copy runs directly from the opened source
			// stream into the created destination stream with no transforming layers.
			return CopyTo(
				logger,
				sourceFile,
				destinationFile,
				null,
				null,
				progressVisitor,
				out resultDetails);
		}

		/// <summary>
		/// Kopiert den Inhalt einer Datei in eine andere.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="sourceFile">Die Quelldatei.</param>
		/// <param name="destinationFile">Die Zieldatei.</param>
		/// <param name="readStreamFactories">Eine Liste von Stream-Factories für die Quell-Streams.</param>
		/// <param name="writeStreamFactories">Eine Liste von Stream-Factories für die Ziel-Streams.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <param name="resultDetails">Das erweiterte Ergebnis der Operation.</param>
		/// <returns>True, wenn die Datei erfolgreich kopiert wurde.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn sourceFile oder destinationFile null sind.</exception>
		public static bool CopyTo(
			ILogger logger,
			IFile sourceFile,
			IFile destinationFile,
			ITransformingStreamFactory[] readStreamFactories,
			ITransformingStreamFactory[] writeStreamFactories,
			IFileOperationProgressVisitor progressVisitor,
			out CopyResultDetails resultDetails)
		{
			// Parameterprüfungen
			if (sourceFile == null)
			{
				throw new ArgumentNullException("sourceFile", "Ungültige Quelldatei");
			}
			if (destinationFile == null)
			{
				throw new ArgumentNullException("destinationFile", "Ungültige Zieldatei");
			}

			// Operationsergebnis vorbelegen
			resultDetails = CopyResultDetails.Ok;
			// Schlußendliches Operationsergebnis
			bool operationResult = true;

			// Liste der verwendeten Streams
			ArrayList readStreams = null;
			ArrayList writeStreams = null;
			// Quell- und Zieldateistream
			Stream sourceStream = null;
			Stream destinationStream = null;

			// Zu kopierendes Volumen
			long totalVolume = 0;
			if (operationResult && progressVisitor != null)
			{
				// A size that cannot be determined is reported as -1, letting the progress visitor
				// show progress without a known total.
				if (!sourceFile.GetSize(out totalVolume))
				{
					totalVolume = -1;
				}
			}

			try
			{
				if (operationResult)
				{
					// Quelldatei öffnen
					operationResult =
							operationResult
							&& (sourceStream = sourceFile.Open()) != null;
					if (!operationResult)
					{
						resultDetails = CopyResultDetails.SourceNotReadable;
					}
				}

				if (operationResult)
				{
					// Zieldatei öffnen
					operationResult =
							operationResult
							&& (destinationStream = destinationFile.Create()) != null;
					if (!operationResult)
					{
						resultDetails = CopyResultDetails.DestinationNotWritable;
					}
				}

				// Bytes von Quelle zu Ziel kopieren
				Stream localReadStream = null;
				if (operationResult)
				{
					localReadStream = sourceStream;
					if (readStreamFactories != null)
					{
						readStreams = new ArrayList();
						foreach (ITransformingStreamFactory readStreamFactory in readStreamFactories)
						{
							localReadStream = readStreamFactory.Create(localReadStream);
							readStreams.Add(localReadStream);
						}
					}
				}
				Stream localWriteStream = null;
				if (operationResult)
				{
					localWriteStream = destinationStream;
					if (writeStreamFactories != null)
					{
						writeStreams = new ArrayList();
						// Write factories are applied from last to first, so the first factory in
						// the array wraps outermost and sees the data first, mirroring the read
						// chain where the last factory is outermost.
						for (int i = writeStreamFactories.Length - 1; i >= 0; i--)
						{
							localWriteStream = writeStreamFactories[i].Create(localWriteStream);
							writeStreams.Add(localWriteStream);
						}
					}
				}
				// The helper overwrites resultDetails, so earlier open failures are only kept
				// because the short-circuit skips this call once operationResult is false.
				operationResult =
						operationResult
						&& CopyFromStreamToStream(
								logger,
								localReadStream,
								localWriteStream,
								progressVisitor,
								totalVolume,
								out resultDetails);
			}
			catch (Exception ex)
			{
				operationResult = false;
				// Exceptions from factories or stream creation are logged and name the side that
				// failed: the source until the destination is due, the destination from then on.
				if (resultDetails == CopyResultDetails.Ok)
					resultDetails = (writeStreams != null || (sourceStream != null && destinationStream == null)) ? CopyResultDetails.DestinationNotWritable : CopyResultDetails.SourceNotReadable;
				if (logger != null) logger.AddFormat(LogLevel.Error, "{0}", "FileHelper.CopyTo", FormatException(ex));
			}
			finally
			{
				// Write-Streams schließen
				if (writeStreams != null)
				{
					// Write streams are closed from outermost to innermost so each wrapper can
					// push its remaining bytes into the stream below before that one closes.
					for (int i = writeStreams.Count - 1; i >= 0; i--)
					{
						Stream writeStream = null;
						try
						{
							writeStream = (Stream)writeStreams[i];
							writeStream.Close();
						}
						catch (Exception ex)
						{
							// A wrapper that cannot write its last data leaves an incomplete copy.
							if (operationResult)
							{
								operationResult = false;
								resultDetails = CopyResultDetails.DestinationNotWritable;
							}
							if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen des Ziel-Streams <{0}>:\r\n{1}", "FileHelper.CopyTo", writeStream != null ? writeStream.ToString() : "null", FormatException(ex));
						}
					}
				}

				// Zieldatei schließen
				if (destinationStream != null)
				{
					try
					{
						destinationStream.Close();
					}
					catch (Exception ex)
					{
						// A close failure only overrides the result when the copy had succeeded;
						// an earlier, more specific failure code is kept.
						if (operationResult)
						{
							// Operationsergebnis nicht anzeigen, wenn Ausnahme bei bereits
							// fehlerhaften Operaton
							operationResult = false;
							resultDetails = CopyResultDetails.DestinationNotWritable;
						}
						// Fehlerausgabe dennoch durchführen
						if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der Zieldatei <{0}>:\r\n{1}", "FileHelper.CopyTo", destinationFile, FormatException(ex));
					}
					// Any failure, including one raised while closing, deletes the partly written
					// destination file so no truncated copy remains.
					if (!operationResult)
					{
						// Zieldatei bei aufgetretenem Fehler löschen
						destinationFile.Delete();
					}
				}

				// Read-Streams schließen
				if (readStreams != null)
				{
					// Read streams are closed in creation order, innermost wrapper first; they
					// carry no pending output, so the order does not flush anything.
					foreach (Stream readStream in readStreams)
					{
						try
						{
							readStream.Close();
						}
						catch (Exception ex)
						{
							if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen des Quell-Streams <{0}>:\r\n{1}", "FileHelper.CopyTo", readStream != null ? readStream.ToString() : "null", FormatException(ex));
						}
					}
				}

				//  Quelldatei schließen
				if (sourceStream != null)
				{
					try
					{
						sourceStream.Close();
					}
					catch (Exception ex)
					{
						if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der Quelldatei <{0}>:\r\n{1}", "FileHelper.CopyTo", sourceFile, FormatException(ex));
					}
				}
			}

			// Operation ausgeführt
			return operationResult;
		}

		/// <summary>
		/// Kopiert den Inhalt eines Streams in eine Datei.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="destinationFile">Die Zieldatei.</param>
		/// <param name="stream">Der Stream.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <param name="resultDetails">Das erweiterte Ergebnis der Operation.</param>
		/// <returns>True, wenn die Datei erfolgreich kopiert wurde.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn destinationFile oder stream null sind.</exception>
		public static bool CopyFrom(
			ILogger logger,
			IFile destinationFile,
			Stream stream,
			IFileOperationProgressVisitor progressVisitor,
			out CopyResultDetails resultDetails)
		{
			// Parameterprüfungen
			if (destinationFile == null)
			{
				throw new ArgumentNullException("destinationFile", "Ungültige Zieldatei");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream", "Ungültiger Stream");
			}

			// Operationsergebnis vorbelegen
			resultDetails = CopyResultDetails.Ok;
			// Schlußendliches Operationsergebnis
			bool operationResult = true;

			// Zieldatei
			Stream destinationStream = null;

			// Zu kopierendes Volumen
			long totalVolume = 0;
			if (operationResult && progressVisitor != null)
			{
				try
				{
					// Only the bytes from the current position to the end are counted, since the
					// copy starts where the caller left the stream; non-seekable streams report
					// -1.
					totalVolume = stream.CanSeek ? stream.Length - stream.Position : -1;
				}
				catch
				{
					totalVolume = -1;
				}
			}

			// The caller's stream is never closed here; only the destination created by this
			// method is closed and, on failure, deleted.
			try
			{
				if (operationResult)
				{
					// Zieldatei öffnen
					operationResult =
							operationResult
							&& (destinationStream = destinationFile.Create()) != null;
					if (!operationResult)
					{
						resultDetails = CopyResultDetails.DestinationNotWritable;
					}
				}

				// Bytes von Quelle zu Ziel kopieren
				operationResult =
						operationResult
						&& CopyFromStreamToStream(
								logger,
								stream,
								destinationStream,
								progressVisitor,
								totalVolume,
								out resultDetails);
			}
			finally
			{
				// Zieldatei schließen
				if (destinationStream != null)
				{
					try
					{
						destinationStream.Close();
					}
					catch (Exception ex)
					{
						if (operationResult)
						{
							// Operationsergebnis nicht anzeigen, wenn Ausnahme bei bereits
							// fehlerhaften Operaton
							operationResult = false;
							resultDetails = CopyResultDetails.DestinationNotWritable;
						}
						// Fehlerausgabe dennoch durchführen
						if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der Zieldatei <{0}>:\r\n{1}", "FileHelper.CopyFrom", destinationFile, FormatException(ex));
					}
					if (!operationResult)
					{
						// Zieldatei bei aufgetretenem Fehler löschen
						destinationFile.Delete();
					}
				}
			}

			// Operation ausgeführt
			return operationResult;
		}

		/// <summary>
		/// Überprüft zwei Dateien auf identische Datenkonstellationen. Dieser Algorithmus ist für einen
		/// parallelen Dateizugriff konzipiert.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="sourceFile1">Die 1. Quelldatei.</param>
		/// <param name="sourceFile2">Die 2. Quelldatei.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <param name="contentIsEqual">Gibt an, ob die Inhalte der beiden Dateien identisch sind.</param>
		/// <param name="resultDetails">Das erweiterte Ergebnis der Operation.</param>
		/// <returns>True, wenn die Datei erfolgreich verglichen wurden.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn sourceFile1 oder sourceFile2 null sind.</exception>
		public static bool CompareContentParallel(
			ILogger logger,
			IFile sourceFile1,
			IFile sourceFile2,
			IFileOperationProgressVisitor progressVisitor,
			out bool contentIsEqual,
			out CompareContentResultDetails resultDetails)
		{
			// Parameterprüfungen
			if (sourceFile1 == null)
			{
				throw new ArgumentNullException("sourceFile1", "Ungültige Quelldatei");
			}
			if (sourceFile2 == null)
			{
				throw new ArgumentNullException("sourceFile2", "Ungültige Quelldatei");
			}

			// Operationsergebnis vorbelegen
			contentIsEqual = false;
			resultDetails = CompareContentResultDetails.Ok;
			// Schlußendliches Operationsergebnis
			bool operationResult = true;

			// Quelldatei 1
			Stream sourceStream1 = null;
			// Quelldatei 2
			Stream sourceStream2 = null;

			// Flag, ob der Inhalt der beiden Dateien identisch ist
			bool _contentIsEqual = true;

			// Bisher verarbeitete Datenmenge
			long readVolume = 0;
			// Gesamtes Datenvolumen
			long totalVolume = 0;
			// The total is the sum of both file sizes, because progress counts bytes read from
			// both streams; if either size is unknown the total stays -1.
			if (operationResult && progressVisitor != null)
			{
				long tmpSize;
				if (sourceFile1.GetSize(out tmpSize))
				{
					totalVolume += tmpSize;
				}
				else
				{
					totalVolume = -1;
				}
			}
			if (operationResult && progressVisitor != null && totalVolume != -1)
			{
				long tmpSize;
				if (sourceFile2.GetSize(out tmpSize))
				{
					totalVolume += tmpSize;
				}
				else
				{
					totalVolume = -1;
				}
			}

			try
			{
				if (operationResult)
				{
					// 1. Quelldatei öffnen
					operationResult =
							operationResult
							&& (sourceStream1 = sourceFile1.Open()) != null;
					if (!operationResult)
					{
						resultDetails = CompareContentResultDetails.FirstSourceNotReadable;
					}
				}

				if (operationResult)
				{
					// 2. Quelldatei öffnen
					operationResult =
							operationResult
							&& (sourceStream2 = sourceFile2.Open()) != null;
					if (!operationResult)
					{
						resultDetails = CompareContentResultDetails.SecondSourceNotReadable;
					}
				}

				// Inhalt der Dateien vergleichen
				if (operationResult)
				{
					// Puffer anlegen
					byte[] buffer1 = new byte[FileHelper.DefaultBufferSize];
					byte[] buffer2 = new byte[FileHelper.DefaultBufferSize];

					if (operationResult && progressVisitor != null)
					{
						progressVisitor.Progress(readVolume, totalVolume);
					}

					while (operationResult && _contentIsEqual)
					{
						// Quelldatei 1 einlesen
						int read1 = -1;
						int read2 = -1;

						// Quelldatei 1
						try
						{
							if (operationResult)
							{
								// StreamHelper.Read is used so each call returns equal-sized
								// chunks from both files; with a plain Read, a short read on one
								// side would be taken as a difference.
								read1 = StreamHelper.Read(sourceStream1, buffer1, 0, buffer1.Length);
								readVolume += read1;
							}
						}
						catch (Exception ex)
						{
							operationResult = false;
							resultDetails = CompareContentResultDetails.FirstSourceNotReadable;
							if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Lesen der 1. Quelldatei <{0}>:\r\n{1}", "FileHelper.CompareContentParallel", sourceFile1, FormatException(ex));
						}
						// Progress is reported after each file's read, so readVolume climbs
						// towards size1 + size2.
						if (operationResult && progressVisitor != null && read1 > 0)
						{
							progressVisitor.Progress(readVolume, totalVolume);
						}

						// Quelldatei 2
						try
						{
							if (operationResult)
							{
								read2 = StreamHelper.Read(sourceStream2, buffer2, 0, buffer2.Length);
								readVolume += read2;
							}
						}
						catch (Exception ex)
						{
							operationResult = false;
							resultDetails = CompareContentResultDetails.SecondSourceNotReadable;
							if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Lesen der 2. Quelldatei <{0}>:\r\n{1}", "FileHelper.CompareContentParallel", sourceFile2, FormatException(ex));
						}
						if (operationResult && progressVisitor != null && read2 > 0)
						{
							progressVisitor.Progress(readVolume, totalVolume);
						}

						// Datenblöcke verglichen?
						if (operationResult && read1 == read2)
						{
							// Ende da?
							if (read1 == 0)
							{
								break;
							}

							// Daten vergleichen
							for (int i = 0; i < read1; i++)
							{
								if (buffer1[i] != buffer2[i])
								{
									_contentIsEqual = false;
									break;
								}
							}
						}
						else
						{
							_contentIsEqual = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				operationResult = false;
				if (logger != null) logger.AddFormat(LogLevel.Error, "{0}", "FileHelper.CompareContentParallel", FormatException(ex));
			}
			finally
			{
				// Quelldatei 1 schließen
				if (sourceStream1 != null)
				{
					try
					{
						sourceStream1.Close();
					}
					catch (Exception ex)
					{
						if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der 1. Quelldatei <{0}>:\r\n{1}", "FileHelper.CompareContentParallel", sourceFile1, FormatException(ex));
					}
				}
				// Quelldatei 2 schließen
				if (sourceStream2 != null)
				{
					try
					{
						sourceStream2.Close();
					}
					catch (Exception ex)
					{
						if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der 2. Quelldatei <{0}>:\r\n{1}", "FileHelper.CompareContentParallel", sourceFile2, FormatException(ex));
					}
				}
			}

			// Prüfergebnis übertragen
			if (operationResult)
			{
				// On a read or open failure contentIsEqual stays false, so callers never see a
				// match from an incomplete comparison.
				contentIsEqual = _contentIsEqual;
			}

			// Operation ausgeführt
			return operationResult;
		}

		/// <summary>
		/// Überprüft zwei Dateien auf identische Datenkonstellationen. Dieser Algorithmus ist für den seriellen
		/// Dateizugriff konzipiert, wenn die Dateien eine unterschiedliche Größe aufweisen, werden die Prüfsummen
		/// gleich als nicht identisch gemeldet.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="sourceFile1">Die 1. Quelldatei.</param>
		/// <param name="sourceFile2">Die 2. Quelldatei.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <param name="contentIsEqual">Gibt an, ob die Inhalte der beiden Dateien identisch sind.</param>
		/// <param name="resultDetails">Das erweiterte Ergebnis der Operation.</param>
		/// <returns>True, wenn die Datei erfolgreich verglichen wurden.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn sourceFile1 oder sourceFile2 null sind.</exception>
		public static bool CompareContentSuccessive(
			ILogger logger,
			IFile sourceFile1,
			IFile sourceFile2,
			IFileOperationProgressVisitor progressVisitor,
			out bool contentIsEqual,
			out CompareContentResultDetails resultDetails)
		{
			// Parameterprüfungen
			if (sourceFile1 == null)
			{
				throw new ArgumentNullException("sourceFile1", "Ungültige Quelldatei");
			}
			if (sourceFile2 == null)
			{
				throw new ArgumentNullException("sourceFile2", "Ungültige Quelldatei");
			}

			// Operationsergebnis vorbelegen
			contentIsEqual = true;
			resultDetails = CompareContentResultDetails.Ok;
			// Schlußendliches Operationsergebnis
			bool operationResult = true;

			// Zu kopierendes Volumen
			long totalVolume = -1;
			if (operationResult && progressVisitor != null)
			{
				long size1;
				long size2;
				// The sizes are only checked when a progress visitor is passed; without one both
				// hashes are always computed, even for files of different length.
				if (sourceFile1.GetSize(out size1) && sourceFile2.GetSize(out size2))
				{
					totalVolume = size1 + size2;
					// Grobe Prüfung über Dateigröße
					contentIsEqual = size1 == size2;
				}
			}

			if (operationResult)
			{
				// Grobe Prüfung über Dateigröße
				if (contentIsEqual)
				{
					// Hash1 und Hash2 berechnen
					MD5Algorithm hash1 = new MD5Algorithm();
					MD5Algorithm hash2 = new MD5Algorithm();

					SubOperationProgressVisitor progressVisitor1 = null;
					// Datei 1 berechnen
					if (operationResult)
					{
						// The first sub-operation covers the progress range starting at 0 within
						// totalVolume; the second visitor continues from where the first ended.
						progressVisitor1 = new SubOperationProgressVisitor(progressVisitor, 0, totalVolume);
						operationResult = operationResult && FileHelper.ComputeHash(logger, sourceFile1, hash1, progressVisitor1);
						if (!operationResult)
						{
							resultDetails = CompareContentResultDetails.FirstSourceNotReadable;
						}
					}

					// Datei 2 berechnen
					if (operationResult)
					{
						// progressVisitor1 is never null here, because this block only runs after
						// the first hash succeeded and assigned it.
						SubOperationProgressVisitor progressVisitor2 = progressVisitor1.GetVisitorForNextSubOperation();
						operationResult = operationResult && FileHelper.ComputeHash(logger, sourceFile2, hash2, progressVisitor2);
						if (!operationResult)
						{
							resultDetails = CompareContentResultDetails.SecondSourceNotReadable;
						}
					}

					// Hashes vergleichen
					if (operationResult)
					{
						// Prüfergebnis übertragen
						contentIsEqual = ArrayEx.Compare(hash1.Hash, hash2.Hash);
					}
				}
			}

			// Fehlerhafte Berechnung erfordert Feedback "Inhalt der Dateien ist unterschiedlich"
			if (!operationResult)
			{
				// A failed calculation is reported as "not equal" so that a false return is never
				// paired with contentIsEqual = true.
				contentIsEqual = false;
			}

			// Operation ausgeführt
			return operationResult;
		}

		/// <summary>
		/// Ermittelt den Gesamtspeicherbedarf für alle angegebenen Dateien.
		/// </summary>
		/// <param name="files">Ein Array von Dateien, für die der Gesamtspeicherbedarf ermittelt werden soll.</param>
		/// <param name="size">Der ermittelte Gesamtspeicherbedarf.</param>
		/// <returns>True, wenn der Gesamtspeicherbedarf ermittelt werden konnte.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn keine gültigen <see cref="IFile"></see>-Objekte übergeben wurden.</exception>
		public static bool GetTotalSize(IFile[] files, out long size)
		{
			// Parameterprüfung
			if (files == null)
			{
				throw new ArgumentNullException("files", "Ungültige Dateien");
			}

			// Operationsergebnis
			bool operationResult = true;

			// Gesamtspeicherbedarf
			long totalSize = 0;

			// Effektiver Speicherbedarf
			foreach (IFile file in files)
			{
				if (file != null)
				{
					// Aktuelle Dateigröße
					long fileSize = 0;

					// The first file whose size cannot be read stops the loop; null entries are
					// skipped and add nothing.
					operationResult = operationResult && file.GetSize(out fileSize);
					if (operationResult)
					{
						// Akkumulieren
						totalSize += fileSize;
					}

					// Abbruch
					if (!operationResult)
					{
						break;
					}
				}
			}

			// Operationsergebnis
			size = operationResult ? totalSize : -1;

			// Operationsergebnis
			return operationResult;
		}

		/// <summary>
		/// Ermittelt den Gesamt- und effektiven Speicherbedarf für alle angegebenen Dateien.
		/// </summary>
		/// <param name="files">Ein Array von Dateien, für die der Speicherbedarf ermittelt werden soll.</param>
		/// <param name="blockSize">Die Blockgröße, in der die Dateien auf dem Datenträger abgelegt werden.</param>
		/// <param name="size">Der ermittelte Gesamtspeicherbedarf.</param>
		/// <param name="effectiveSize">Der ermittelte effektive Speicherbedarf.</param>
		/// <returns>True, wenn der Speicherbedarf ermittelt werden konnte.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn keine gültigen <see cref="IFile"></see>-Objekte übergeben wurden.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Wird geworfen, wenn der blockSize kleiner oder gleich 0 ist.</exception>
		public static bool GetTotalAndEffectiveSize(IFile[] files, long blockSize, out long size, out long effectiveSize)
		{
			// Parameterprüfung
			if (files == null)
			{
				throw new ArgumentNullException("files", "Ungültige Dateien");
			}

			// Parameterprüfung
			if (blockSize <= 0)
			{
				throw new ArgumentOutOfRangeException("Ungültige Blockgröße");
			}

			// Operationsergebnis
			bool operationResult = true;

			// Gesamtspeicherbedarf
			long totalSize = 0;

			// Effektiver Speicherbedarf
			long totalEffectiveSize = 0;
			foreach (IFile file in files)
			{
				if (file != null)
				{
					// Aktuelle Dateigröße
					long fileSize = 0;

					operationResult = operationResult && file.GetSize(out fileSize);
					if (operationResult)
					{
						// Gesamtspeicherbedarf akkumulieren
						totalSize += fileSize;

						// Effektiven Speicherbedarf akkumulieren
						totalEffectiveSize += FileHelper.TranslateSizeToEffectiveSize(fileSize, blockSize);
					}

					// Abbruch
					if (!operationResult)
					{
						break;
					}
				}
			}

			// Operationsergebnis
			size = operationResult ? totalSize : -1;
			// On failure both outputs are -1, never a partial sum.
			effectiveSize = operationResult ? totalEffectiveSize : -1;

			// Operationsergebnis
			return operationResult;
		}

		/// <summary>
		/// Liefert die duch Aufrundung auf das nächste Vielfache der BlockGröße effektive Größe einer Datei.
		/// </summary>
		/// <param name="size">Größe der Datei.</param>
		/// <param name="blockSize">Blockgröße, auf die aufgerundet werden soll.</param>
		/// <returns>Effektive Größe.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Wird geworfen, wenn die Größe kleiner als 0 ist.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Wird geworfen, wenn der blockSize kleiner oder gleich 0 ist.</exception>
		public static long TranslateSizeToEffectiveSize(long size, long blockSize)
		{
			if (size < 0)
			{
				throw new ArgumentOutOfRangeException("Ungültige Größe");
			}

			// Parameterprüfung
			if (blockSize <= 0)
			{
				throw new ArgumentOutOfRangeException("Ungültige Blockgröße");
			}

			// An empty file still takes one block, e.g. size 0 with block size 4096 gives 4096.
			if (size <= 0)
			{
				// 0-Byte-Datei wird wie eine 1-Byte-Datei behandelt.
				return blockSize;
			}

			// Rückgabewert berechnen... keine int-Division verwenden!
			return ((size + (blockSize - 1)) / blockSize) * blockSize;
		}

		/// <summary>
		/// Berechnet den Hash einer Datei.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="file">Die zu berechnende Datei.</param>
		/// <param name="hashAlgorithm">Der zu verwendende Hash-Algorithmus.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <returns>True, wenn der Hash erfolgreich berechnet wurde.</returns>
		/// <exception cref="ArgumentNullException">Wird geworfen, wenn kein gültiges File-Objekt oder kein gültiger Hash-Algorithmus übergeben wurden.</exception>
		public static bool ComputeHash(
			ILogger logger,
			IFile file,
			HashAlgorithm hashAlgorithm,
			IFileOperationProgressVisitor progressVisitor)
		{
			// An empty factory array, not null, is passed because the overload iterates it without
			// a null check.
			return ComputeHash(logger, file, hashAlgorithm, new ITransformingStreamFactory[0], progressVisitor);
		}

		/// <summary>
		/// Berechnet den Hash einer Datei.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="file">Die zu berechnende Datei.</param>
		/// <param name="hashAlgorithm">Der zu verwendende Hash-Algorithmus.</param>
		/// <param name="streamFactories">Eine Liste von Stream-Factories.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <returns>True, wenn der Hash erfolgreich berechnet wurde.</returns>
		public static bool ComputeHash(
				ILogger logger,
				IFile file,
				HashAlgorithm hashAlgorithm,
				ITransformingStreamFactory[] streamFactories,
				IFileOperationProgressVisitor progressVisitor)
		{
			// Parameterprüfungen
			if (file == null)
			{
				throw new ArgumentNullException("file", "Ungültige Datei");
			}
			if (hashAlgorithm == null)
			{
				throw new ArgumentNullException("hashAlgorithm", "Ungültiger Hash-Algorithmus");
			}

			// Operationsergebnis vorbelegen
			bool operationResult = true;

			// Datei selbst
			Stream fileStream = null;

			// Zu berechnendes Volumen
			long totalVolume = -1;
			if (operationResult && progressVisitor != null)
			{
				if (!file.GetSize(out totalVolume))
				{
					totalVolume = -1;
				}
			}

			// Bisher verarbeitetes Volumen
			long resultedVolume = 0;

			// Liste der verwendeten Streams
			ArrayList streams = new ArrayList();

			try
			{
				// Datei öffnen
				operationResult = operationResult && (fileStream = file.Open()) != null;
				// Transformierende Streams anlegen
				Stream localReadStream = null;
				if (operationResult)
				{
					localReadStream = fileStream;
					foreach (ITransformingStreamFactory streamFactory in streamFactories)
					{
						localReadStream = streamFactory.Create(localReadStream);
						streams.Add(localReadStream);
					}
				}

				// Datei mit Hash-Algorithmus einlesen
				if (operationResult)
				{
					// Puffer anlegen
					byte[] buffer = new byte[FileHelper.DefaultBufferSize];

					if (operationResult && progressVisitor != null)
					{
						progressVisitor.Progress(0, totalVolume);
					}

					while (operationResult)
					{
						// Datei einlesen
						int read = localReadStream.Read(buffer, 0, buffer.Length);

						// Ende da?
						if (read <= 0)
						{
							break;
						}

						// Datenblock akkumulieren
						hashAlgorithm.TransformBlock(buffer, 0, read, buffer, 0);

						// Fortschritt melden
						if (progressVisitor != null)
						{
							// The processed volume is only counted when a visitor is present,
							// since it serves only progress reports.
							resultedVolume += read;
							progressVisitor.Progress(resultedVolume, totalVolume);
						}
					}

					// Hash endgültig berechnen
					if (operationResult)
					{
						// TransformFinalBlock runs after the loop ends at end of stream, so the
						// hash is only final after a full read without exceptions.
						hashAlgorithm.TransformFinalBlock();
					}
				}
			}
			catch (Exception ex)
			{
				operationResult = false;
				if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme bei der Hash-Berechnung von Datei <{0}>:\r\n{1}", "FileHelper.ComputeHash", file, FormatException(ex));
			}
			finally
			{
				// Streams schließen
				if (streams != null)
				{
					foreach (Stream stream in streams)
					{
						try
						{
							stream.Close();
						}
						catch (Exception ex)
						{
							if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen des Streams <{0}>:\r\n{1}", "FileHelper.ComputeHash", stream != null ? stream.ToString() : "null", FormatException(ex));
						}
					}
				}
				// Datei schließen
				if (fileStream != null)
				{
					try
					{
						fileStream.Close();
					}
					catch (Exception ex)
					{
						if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der Datei <{0}>:\r\n{1}", "FileHelper.ComputeHash", file, FormatException(ex));
					}
				}
			}

			// Operation durchgeführt
			return operationResult;
		}

		/// <summary>
		/// Erzeugt eine Datei.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="file">Die zu erzeugende Datei.</param>
		/// <returns>True, wenn die Operation ausgeführt wurde.</returns>
		public static bool CreateEmpty(
				ILogger logger,
				IFile file)
		{
			// Parameterprüfungen
			if (file == null)
			{
				throw new ArgumentNullException("file", "Ungültige Datei");
			}

			// Operationsergebnis vorbelegen
			bool operationResult = true;

			// Datei selbst
			Stream fileStream = null;

			// Datei öffnen
			operationResult = operationResult && (fileStream = file.Create()) != null;

			// Datei schließen
			if (operationResult)
			{
				try
				{
					// Create is only used to make the file exist; the empty stream is closed at
					// once.
					fileStream.Close();
				}
				catch (Exception ex)
				{
					operationResult = false;
					if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schließen der Datei <{0}>:\r\n{1}", "FileHelper.CreateEmpty", file, FormatException(ex));
				}
			}

			// Operation durchgeführt
			return operationResult;
		}

		// gemeinsame Algorithmen

		/// <summary>
		/// Verarbeitet die Bytes von einem Stream zu einem anderen.
		/// </summary>
		/// <param name="logger">Der zu verwendende Logger.</param>
		/// <param name="source">Der Quell-Stream.</param>
		/// <param name="destination">Der Ziel-Stream.</param>
		/// <param name="progressVisitor">Die Fortschrittsanzeige.</param>
		/// <param name="resultDetails">Das erweiterte Ergebnis der Operation.</param>
		/// <param name="totalVolume">Zu verarbeitendes Gesamtvolumen.</param>
		/// <returns>True, wenn die Datenverarbeitung erfolgreich war.</returns>
		private static bool CopyFromStreamToStream(
				ILogger logger,
				Stream source,
				Stream destination,
				IFileOperationProgressVisitor progressVisitor,
				long totalVolume,
				out CopyResultDetails resultDetails)
		{
			// Operationsergebnis vorbelegen
			resultDetails = CopyResultDetails.Ok;
			// Schlußendliches Operationsergebnis
			bool operationResult = true;

			// Puffer anlegen
			byte[] buffer = new byte[DefaultBufferSize];

			// Bisher kopiertes Volumen
			long resultedVolume = 0;

			if (progressVisitor != null)
			{
				progressVisitor.Progress(resultedVolume, totalVolume);
			}

			while (operationResult)
			{
				// Datei einlesen
				int read = -1;
				try
				{
					read = source.Read(buffer, 0, buffer.Length);
					// A read of 0 marks the end; the following write step then leaves the loop
					// through its else branch.
					resultedVolume += read;
				}
				catch (Exception ex)
				{
					operationResult = false;
					resultDetails = CopyResultDetails.SourceNotReadable;
					if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Lesen: {0}", "FileHelper.CopyFromStreamToStream", FormatException(ex));
				}

				// Datei schreiben
				try
				{
					// The break also runs after a read failure, because operationResult is false
					// then, so a failed read never reaches the write.
					if (operationResult && read > 0)
					{
						destination.Write(buffer, 0, read);
					}
					else
					{
						// Ende da?
						break;
					}
				}
				catch (Exception ex)
				{
					operationResult = false;
					resultDetails = CopyResultDetails.DestinationNotWritable;
					if (logger != null) logger.AddFormat(LogLevel.Error, "Ausnahme beim Schreiben: {0}", "FileHelper.CopyFromStreamToStream", FormatException(ex));
				}

				// Fortschritt melden
				if (operationResult && progressVisitor != null && read > 0)
				{
					progressVisitor.Progress(resultedVolume, totalVolume);
				}
			}

			return operationResult;
		}

		/// <summary>
		/// Formatiert eine Ausnahme für die Ausgabe im Log.
		/// </summary>
		/// <param name="ex">Die Ausnahme.</param>
		/// <returns>Die formatierte Ausnahme.</returns>
		private static string FormatException(Exception ex)
		{
			return ex.ToString();
		}
	}
	#endregion
}
