using System.Collections;

namespace Ralranor.Io
{
	/// <summary>
	/// Case-insensitive IComparer for IDirectory, by bare name or full name.
	/// </summary>
	public sealed class DirectoryNameCaseInsensitivComparer : IComparer
	{
		#region fields

		private bool m_CompareWithFullPath;

		#endregion fields

		#region constructors

		//
		// Konstruktoren
		//

		public DirectoryNameCaseInsensitivComparer(bool compareWithFullPath)
		{
			m_CompareWithFullPath = compareWithFullPath;
		}
		#endregion constructors

		#region public methods

		//
		// Öffentliche Methoden
		//

		/// <summary>
		/// Implementierung des Interace IComparer. Vergleicht zwei IDirectory-Objekte.
		/// Der Vergleichsalgorithmus ist folgender:<br/>
		/// - wenn x == y => 0;<br/>
		/// - wenn x ist kein Typ IDirectory => -1;<br/>
		/// - wenn y ist kein Typ IDirectory => +1;<br/>
		/// - ist m_CompareWithFullPath false, wird der Verzeichnisname x.NameWithoutPath in Großbuchstaben mit
		///   y.NameWithoutPath in Großbuchstaben für die Rückgabe verwendet;<br/>
		/// - ist m_CompareWithFullPath true, wird der Verzeichnisname x.Name in Großbuchstaben mit
		///   y.Name in Großbuchstaben für die Rückgabe verwendet;
		/// </summary>
		/// <param name="x">Objekt x.</param>
		/// <param name="y">Objekt y.</param>
		/// <returns>-1, 0 oder +1.</returns>
		public int Compare(object x, object y)
		{
			// Reference identity, which also covers both being null.
			if (x == y)
			{
				return 0;
			}

			IDirectory directoryX = x as IDirectory;
			if (directoryX == null)
			{
				// A non-directory x sorts first even if y is also not a directory, so two such
				// values compare as -1 both ways.
				return -1;
			}

			IDirectory directoryY = y as IDirectory;
			if (directoryY == null)
			{
				return 1;
			}

			if (m_CompareWithFullPath)
			{
				// Upper-casing makes names differing only in case compare as 0.
				return directoryX.Name.ToUpper().CompareTo(directoryY.Name.ToUpper());
			}
			return directoryX.NameWithoutPath.ToUpper().CompareTo(directoryY.NameWithoutPath.ToUpper());
		}
		#endregion public methods
	}
}
