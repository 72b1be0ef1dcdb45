using System;
using System.Collections;

namespace Ralranor.Io
{
	/// <summary>
	/// Folder operations expressed through IDirectory and IFile, reporting failure as false instead
	/// of exceptions.
	/// </summary>
	public sealed class DirectoryHelper
	{
		#region public static methods

		#region Delete

		/// <summary>
		/// Löscht das Verzeichnis <b>directory</b>.
		/// </summary>
		/// <param name="directory">Zu löschendes Verzeichnis.</param>
		/// <param name="recursive">
		/// Gibt an, ob auch Unterverzeichnisse von <b>directory</b> und die darin enthaltenen Dateien gelöscht werden sollen.<br/>
		/// false, wenn die Unterverzeichnisse und die darin enthaltenen Dateien nicht gelöscht werden sollen.<br/>
		/// true, wenn die Unterverzeichnisse und die darin enthaltenen Dateien gelöscht werden sollen.
		/// </param>
		/// <returns>
		/// true, wenn das Verzeichnis <b>directory</b> gelöscht wurde, sonst false.
		/// </returns>
		/// <exception cref="ArgumentNullException"><b>directory</b> = null</exception>
		public static bool Delete(IDirectory directory, bool recursive)
		{
			if (directory == null)
			{
				throw new ArgumentNullException ("directory", "Ungültiges Verzeichnis");
			}

			bool success = true;
			if (recursive)
			{
				IFile[] files = null;
				// Files are deleted before subfolders so each folder is empty when Delete(false)
				// runs.
				success = success && directory.Find (out files);
				if (success)
				{
					foreach (IFile file in files)
					{
						// After the first failure the && short-circuit skips the remaining
						// deletions, leaving them in place.
						success = success && file.Delete ();
					}
				}

				IDirectory[] subDirectories = null;
				success = success && directory.Find (out subDirectories);
				if (success)
				{
					foreach (IDirectory subDirectory in subDirectories)
					{
						success = success && Delete (subDirectory, true);
					}
				}
			}

			// The folder itself is removed only when every earlier step succeeded.
			success = success && directory.Delete (false);
			return success;
		}

		#endregion Delete

		#region DeleteFiles

		/// <summary>
		/// Löscht alle enthaltenen Dateien des Verzeichnisses <b>directory</b>.<br/>
		/// Unterverzeichnisse oder enthaltene Dateien in Unterverzeichnissen werden nicht gelöscht.
		/// </summary>
		/// <param name="directory">Zu löschendes Verzeichnis.</param>
		/// <returns>
		/// true, wenn alle Dateien des Verzeichnisses <b>directory</b> gelöscht wurde, sonst false.
		/// </returns>
		/// <exception cref="ArgumentNullException"><b>directory</b> = null</exception>
		public static bool DeleteFiles(IDirectory directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException ("directory", "Ungültiges Verzeichnis");
			}

			bool success = true;
			IFile[] files = null;
			// Only top-level files are affected; subfolders and their contents remain.
			success = success && directory.Find (out files);
			if (success)
			{
				foreach (IFile file in files)
				{
					success = success && file.Delete ();
				}
			}
			return success;
		}

		#endregion DeleteFiles

		#region Merge

		/// <summary>
		/// Mergt die Verzeichnisse <b>sourceDirectory1</b> und <b>sourceDirectory2</b> in das
		/// Verzeichnis <b>destinationDirectory</b>.<br/>
		/// Dateien, die in beiden Quellverzeichnissen enthalten sind, müssen inhaltlich gleich sein.
		/// </summary>
		/// <param name="destinationDirectory">Hier hinein sollen die Inhalte der beiden Quellverzeichnisse kommen.</param>
		/// <param name="sourceDirectory1">Das erste Quellverzeichnis.</param>
		/// <param name="sourceDirectory2">Das zweite Quellverzeichnis.</param>
		/// <returns>true, wenn das Mergen erfolgreich war.</returns>
		/// <exception cref="ArgumentNullException"><b>destinationDirectory</b> = null</exception>
		public static bool Merge(
			IDirectory destinationDirectory,
			IDirectory sourceDirectory1,
			IDirectory sourceDirectory2)
		{
			// Without a visitor no size totals are computed and progress is not reported.
			MergeResultDetails resultDetails;
			return Merge (destinationDirectory, sourceDirectory1, sourceDirectory2, null, out resultDetails);
		}

		/// <summary>
		/// Mergt die Verzeichnisse <b>sourceDirectory1</b> und <b>sourceDirectory2</b> in das
		/// Verzeichnis <b>destinationDirectory</b>.<br/>
		/// Dateien, die in beiden Quellverzeichnissen enthalten sind, müssen inhaltlich gleich sein.<br/>
		/// Folgende Bedeutungen haben die möglichen Werte von <b>resultDetails</b>:
		/// <list type="table">
		///   <listheader>
		///     <term>Wert</term><description>Bedeutung</description>
		///  </listheader>
		///  <item>
		///     <term>MergeResultDetails.Ok</term><description>Der Merge war erfolgreich.</description>
		///  </item>
		///  <item>
		///     <term>MergeResultDetails.FirstSourceDirectoryNotReadable</term>
		///     <description>Das Quellverzeichnis <b>sourceDirectory1</b> konnte nicht gelesen werden.</description>
		///  </item>
		///  <item>
		///     <term>MergeResultDetails.DestinationDirectoryNotWritable</term>
		///     <description>Das Zielverzeichnis <b>destinationDirectory</b> konnte nicht geschrieben werden.</description>
		///  </item>
		///  <item>
		///     <term>MergeResultDetails.SecondSourceDirectoryNotReadable</term>
		///     <description>Das Quellverzeichnis <b>sourceDirectory2</b> konnte nicht gelesen werden.</description>
		///  </item>
		///  <item>
		///     <term>MergeResultDetails.Conflict</term>
		///     <description>Es kam zu einem Konflikt zwischen den beiden Quellverzeichnissen.</description>
		///  </item>
		/// </list>
		/// </summary>
		/// <param name="destinationDirectory">Hier hinein sollen die Inhalte der beiden Quellverzeichnisse kommen.</param>
		/// <param name="sourceDirectory1">Das erste Quellverzeichnis.</param>
		/// <param name="sourceDirectory2">Das zweite Quellverzeichnis.</param>
		/// <param name="progressVisitor">Ruft bei Verwendung Visitor-Methoden im Verlauf der Methode auf.</param>
		/// <param name="resultDetails">Container für das Ergebnis der Methode.</param>
		/// <returns>true, wenn das Mergen erfolgreich war.</returns>
		/// <exception cref="ArgumentNullException"><b>destinationDirectory</b> = null</exception>
		public static bool Merge(
			IDirectory destinationDirectory,
			IDirectory sourceDirectory1, IDirectory sourceDirectory2,
			IFileOperationProgressVisitor progressVisitor,
			out MergeResultDetails resultDetails)
		{
			// Either source may be null and is then treated as empty; only the destination is
			// required.
			if (destinationDirectory == null)
			{
				throw new ArgumentNullException ("destinationDirectory", "Ungültiges Zielverzeichnis");
			}

			//
			// Initialisierung
			//

			// Rückgabe initialisieren
			resultDetails = MergeResultDetails.Ok;

			// Erfolg initialisieren
			bool success = true;

			// Dateien
			IFile[] directory1Files = new IFile[0];
			// Starting with empty arrays keeps the later loops valid when a source is null or
			// unreadable.
			IFile[] directory2Files = new IFile[0];
			IFile[] fullFiles = new IFile[0];
			IFile[] uniqueFiles = new IFile[0];

			// Fortschritt
			long totalVolume = 0;
			// Total bytes expected for compares and copies; -1 marks the total as unknown once any
			// size could not be read.
			long totalVolumeToCopy = 0;

			//
			// Prüfung der Quellverzeichnisse
			//

			// Sind beide Quellverzeichnisse gleich, wird nur das erste verwendet
			if ((sourceDirectory1 != null) && (sourceDirectory2 != null) && (sourceDirectory1.Equals (sourceDirectory2)))
			{
				// Equal sources are read once so their shared files are not compared against
				// themselves.
				sourceDirectory2 = null;
			}

			//
			// Vorbereitung
			//

			if (success && (sourceDirectory1 != null))
			{
				success = success && sourceDirectory1.Find (out directory1Files);
				if (!success)
				{
					resultDetails = MergeResultDetails.FirstSourceDirectoryNotReadable;
				}
			}

			if (success && (sourceDirectory2 != null))
			{
				success = success && sourceDirectory2.Find (out directory2Files);
				if (!success)
				{
					resultDetails = MergeResultDetails.SecondSourceDirectoryNotReadable;
				}
			}

			// Files of source 2 are split by case-insensitive bare name: names also in source 1
			// must match in content, the rest are copied from source 2.
			if (success && (directory2Files.Length > 0))
			{
				ArrayList fullFilesList = new ArrayList();
				ArrayList uniqueFilesList = new ArrayList();

				foreach (IFile file2 in directory2Files)
				{
					bool isFullFile = false;
					foreach (IFile file1 in directory1Files)
					{
						if (file1.NameWithoutPath.ToUpper().Equals (file2.NameWithoutPath.ToUpper()))
						{
							// Shared files are counted as both sizes because each comparison reads
							// both copies.
							if ((progressVisitor != null) && (totalVolumeToCopy >= 0))
							{
								long size1;
								long size2;
								if (file1.GetSize (out size1) && file2.GetSize (out size2))
								{
									totalVolumeToCopy += size1 + size2;
								}
								else
								{
									totalVolumeToCopy = -1;
								}
							}
							isFullFile = true;
							break;
						}
					}
					//
					// Datei, welche in beiden enthalten ist
					//
					if (isFullFile)
					{
						// This list holds source-2 files present in both sources, not source-1
						// files.
						fullFilesList.Add (file2);
					}
					//
					// Datei, welche nur im zweiten Verzeichnis enthalten ist
					//
					else
					{
						uniqueFilesList.Add (file2);
					}
				}
				fullFiles = (IFile[])fullFilesList.ToArray (typeof (IFile));
				uniqueFiles = (IFile[])uniqueFilesList.ToArray (typeof (IFile));
			}
			//
			// Ermitteln wie viele Daten eventuell kopiert werden müssen
			//
			if (success && (progressVisitor != null) && (totalVolumeToCopy >= 0))
			{
				long size1;
				long size2;
				// Adds the copy volume: every source-1 file plus the source-2-only files. Example:
				// 3 shared files of 10 bytes and 2 unique of 5 give 60 + 30 + 10 = 100.
				if (FileHelper.GetTotalSize(directory1Files, out size1) && FileHelper.GetTotalSize(uniqueFiles, out size2))
				{
					totalVolumeToCopy += size1 + size2;
				}
				else
				{
					totalVolumeToCopy = -1;
				}
			}
			//
			// Visitor informieren
			//
			if ((success) && (progressVisitor != null))
			{
				progressVisitor.Progress(totalVolume, totalVolumeToCopy);
			}
			
			//
			// Vergleich der Dateien
			//
			if (success)
			{
				// Every shared pair is compared before anything is written, so a conflict leaves
				// the destination untouched.
				foreach (IFile file in fullFiles)
				{
					bool contentIsEqual = true;
					if (success)
					{
						SubOperationProgressVisitor subVisitor = new SubOperationProgressVisitor (
							progressVisitor, totalVolume, totalVolumeToCopy);
						CompareContentResultDetails details = CompareContentResultDetails.Ok;
						// file comes from source 2 and its argument from source 1, so the
						// compare's first/second readability results map to the opposite sources
						// below.
						success = success && file.CompareContent(
							sourceDirectory1.ConstructFile(file.NameWithoutPath),
							subVisitor, out contentIsEqual, out details);
						if (success)
						{
							totalVolume += subVisitor.Volume;
						}
						if (!success)
						{
							if (details == CompareContentResultDetails.FirstSourceNotReadable)
							{
								resultDetails = MergeResultDetails.SecondSourceDirectoryNotReadable;
							}
							else if (details == CompareContentResultDetails.SecondSourceNotReadable)
							{
								resultDetails = MergeResultDetails.FirstSourceDirectoryNotReadable;
							}
						}
					}
					if (success)
					{
						// Content differing only counts after the compare itself succeeded; a
						// differing pair is reported as Conflict.
						success = success && contentIsEqual;
						if (!success)
						{
							resultDetails = MergeResultDetails.Conflict;
						}
					}
					if (!success)
					{
						break;
					}
				}
			}

			// 
			// Kopieren der Dateien
			//
			if (success)
			{
				ArrayList targetFiles = new ArrayList();
				// All source-1 files are copied, including shared ones; their source-2 twins are
				// skipped because their content was shown equal.
				foreach (IFile file in directory1Files)
				{
					SubOperationProgressVisitor subVisitor = new SubOperationProgressVisitor (
						progressVisitor, totalVolume, totalVolumeToCopy);
					IFile targetFile = destinationDirectory.ConstructFile(file.NameWithoutPath);
					CopyResultDetails details = CopyResultDetails.Ok;
					// After a failure the short-circuit skips the remaining copies, but the loop
					// still runs and creates sub-visitors.
					success = success && file.CopyTo (targetFile, subVisitor, out details);
					if (success)
					{
						totalVolume += subVisitor.Volume;
					}
					if (!success)
					{
						if (details == CopyResultDetails.SourceNotReadable)
						{
							resultDetails = MergeResultDetails.FirstSourceDirectoryNotReadable;
						}
						else if (details == CopyResultDetails.DestinationNotWritable)
						{
							resultDetails = MergeResultDetails.DestinationDirectoryNotWritable;
						}
					}
					if (success)
					{
						targetFiles.Add(targetFile);
					}
				}

				// Only files existing in source 2 alone are copied from it.
				foreach (IFile file in uniqueFiles)
				{
					SubOperationProgressVisitor subVisitor = new SubOperationProgressVisitor (
						progressVisitor, totalVolume, totalVolumeToCopy);
					IFile targetFile = destinationDirectory.ConstructFile(file.NameWithoutPath);
					CopyResultDetails details = CopyResultDetails.Ok;
					success = success && file.CopyTo (targetFile, subVisitor, out details);
					if (success)
					{
						totalVolume += subVisitor.Volume;
					}
					if (!success)
					{
						if (details == CopyResultDetails.SourceNotReadable)
						{
							resultDetails = MergeResultDetails.SecondSourceDirectoryNotReadable;
						}
						else if (details == CopyResultDetails.DestinationNotWritable)
						{
							resultDetails = MergeResultDetails.DestinationDirectoryNotWritable;
						}
					}
					if (success)
					{
						targetFiles.Add(targetFile);
					}
				}

				// On failure the files copied in this call are deleted again; a file that existed
				// in the destination before and was overwritten is deleted too.
				if (!success)
				{
					foreach (IFile file in targetFiles)
					{
						file.Delete();
					}
				}
			}
			return success;
		}
		#endregion Merge

		#region GetParentDirectories

		public static IDirectory[] GetParentDirectories(IDirectory directory)
		{
			if (directory == null)
			{
				throw new ArgumentNullException ("directory", "Ungültiges Verzeichnis");
			}

			ArrayList parentDirectories = new ArrayList();
			// Walks upward until GetParentDirectory returns null.
			while ((directory = directory.GetParentDirectory()) != null)
			{
				parentDirectories.Add(directory);
			}
			// Reversed so the result runs from the topmost ancestor down to the direct parent; the
			// directory itself is excluded.
			parentDirectories.Reverse();
			return (IDirectory[])parentDirectories.ToArray(typeof(IDirectory));
		}
		#endregion GetParentDirectories

		#endregion public static methods
	}
}
