using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// Eine Datei, unabhängig von der Implementierung des Dateisystems (siehe FileExFileAdapter).
	/// </summary>
	public interface IFile
	{
		/// <summary>
		/// Die effektive Implementation hinter einem Decorator.
		/// </summary>
		IFile EffectiveImplementation { get; }

		/// <summary>
		/// Liefert den vollständigen Pfad-Dateinamen.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Liefert den Dateinamen ohne Pfad.
		/// </summary>
		string NameWithoutPath { get; }

		/// <summary>
		/// Prüft, ob die Datei existiert; im Fehlerfall false.
		/// </summary>
		bool Exists();

		/// <summary>
		/// Liefert die Dateigröße in Bytes; im Fehlerfall false und size = -1.
		/// </summary>
		bool GetSize(out long size);

		/// <summary>
		/// Kopiert die Datei zur übergebenen Datei und liefert das Ergebnis detailiert mit.
		/// </summary>
		bool CopyTo(IFile destinationFile, IFileOperationProgressVisitor progressVisitor,
			out CopyResultDetails resultDetails);

		/// <summary>
		/// Vergleicht den Inhalt der Datei mit dem der übergebenen Datei.
		/// </summary>
		bool CompareContent(IFile sourceFile, IFileOperationProgressVisitor progressVisitor,
			out bool contentIsEqual, out CompareContentResultDetails resultDetails);

		/// <summary>
		/// Löscht die Datei.
		/// </summary>
		bool Delete();

		/// <summary>
		/// Erstellt (überschreibt) die Datei; im Fehlerfall null.
		/// </summary>
		Stream Create();

		/// <summary>
		/// Öffnet die Datei; im Fehlerfall null.
		/// </summary>
		Stream Open();
	}
}
