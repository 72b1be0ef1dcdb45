using System;
using System.Collections;
using System.IO;

namespace Ralranor.Io
{
    /// <summary>
    /// Implementiert erweiterte Methoden auf <see cref="Path"/>.
    /// </summary>
    public sealed class PathEx
    {
        /// <summary>
        /// Teilt die Pfadkomponenten eines Verzeichnisses auf.
        /// </summary>
        /// <param name="directory">Das aufzuteilende Verzeichnis.</param>
        /// <param name="parts">Die Teile des Verzeichnisses (muss nachträglich von <c>null</c> unterschieden werden, auch wenn ein Rückgabewert von <c>true</c> vorliegt).</param>
        /// <returns><c>true</c>, falls das Verzeichnis aufgeteilt werden konnte, ansonsten <c>false</c>.</returns>
        public static bool SplitDirectoryParts(string directory, out string[] parts)
        {
            // Only a null directory throws. An unrooted path returns false and leaves parts null.
            if (directory == null)
            {
                throw new ArgumentNullException("directory", "Ungültiges Verzeichnis");
            }
            parts = null;

            bool success = true;

            success = success && Path.IsPathRooted(directory);

            ArrayList result = new ArrayList();
            if (success)
            {
                string root = Path.GetPathRoot(directory);
                result.Add(root);

                if (directory.StartsWith(root))
                {
                    directory = directory.Substring(root.Length);
                }

                // The trailing separator keeps the last segment: GetDirectoryName of "a\b" drops
                // "b", while for "a\b\" it returns "a\b".
                if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                        !directory.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    directory += Path.DirectorySeparatorChar;
                }

                // Example: "\a\b" gives root "\", remainder "a\b\", and parts { "\", "a", "b" }.
                string dirName = Path.GetDirectoryName(directory);
                if (dirName != null)
                {
                    string[] dirParts = dirName.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    int index = 0;
                    // Leading empty segments are skipped. Collection then stops at the first empty
                    // segment, so nothing after a doubled separator is returned.
                    while (index < dirParts.Length && dirParts[index].Length == 0)
                    {
                        index++;
                    }
                    while (index < dirParts.Length && dirParts[index].Length > 0)
                    {
                        result.Add(dirParts[index++]);
                    }
                }
            }

            if (success)
            {
                parts = (string[])result.ToArray(typeof(string));
            }

            return success;
        }
    }
}
