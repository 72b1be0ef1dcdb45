using System;
using System.Collections;
using System.IO;

namespace Ralranor.Log
{
    /// <summary>
    /// Basisklasse für Logdateien, die täglich gewechselt werden.
    /// </summary>
    public abstract class LogRollingFileBase : LoggerSkeleton
    {
        /// <summary>
        /// Der Basis-Dateiname.
        /// </summary>
        private string m_FileNameBase;

        /// <summary>
        /// Die maximale Anzahl aufzubewahrender Dateien (0: unbegrenzt).
        /// </summary>
        private uint m_MaximumFileCount;

        /// <summary>
        /// Der zuletzt verwendete Logger.
        /// </summary>
        private ILogger m_LastLogger;

        /// <summary>
        /// Der Zeitpunkt des letzten Wechsels.
        /// </summary>
        private DateTime m_LastAccess;

        /// <summary>
        /// Erzeugt das Log-Objekt.
        /// </summary>
        /// <param name="filename">Dateiname.</param>
        /// <returns>Der Logger.</returns>
        protected internal abstract ILogger CreateLogFileImplementation(string filename);

        /// <summary>
        /// <see cref="LogRollingFileBase"/>.
        /// </summary>
        /// <param name="fileNameBase">Dateiname.</param>
        /// <param name="minimumLevel">Logginglevel.</param>
        /// <param name="maximumFileCount">Anzahl Dateien.</param>
        public LogRollingFileBase(string fileNameBase, LogLevel minimumLevel, uint maximumFileCount)
            : base(minimumLevel)
        {
            m_FileNameBase = fileNameBase;
            // 0 keeps all files. Otherwise only the newest maximumFileCount dated files survive a
            // roll.
            m_MaximumFileCount = maximumFileCount;
        }

        /// <summary>
        /// Gibt das aktuelle Datum zurück.
        /// </summary>
        /// <returns>Das aktuelle Datum.</returns>
        protected virtual DateTime GetCurrentDate()
        {
            // Overridable to supply the date that decides rolling.
            return DateTime.Now;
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
            DateTime now = GetCurrentDate();
            bool rolled;
            // Rolls on the first write and whenever the calendar day differs from that of the last
            // roll. Example: base "\log\app.txt" writes to "\log\app-yyyy-MM-dd.txt", filled with
            // the current date.
            if (m_LastLogger == null || now.Date != m_LastAccess.Date)
            {
                rolled = true;
                string filename = Path.Combine(
                    Path.GetDirectoryName(m_FileNameBase),
                    String.Format("{0}-{1}{2}", Path.GetFileNameWithoutExtension(m_FileNameBase), now.ToString("yyyy-MM-dd"), Path.GetExtension(m_FileNameBase)));
                m_LastLogger = CreateLogFileImplementation(filename);
                // m_LastAccess changes only on a roll, so it holds the date of the current file.
                m_LastAccess = now;
            }
            else
            {
                rolled = false;
            }

            // forced is passed on so the day logger honours it against its own minimum.
            m_LastLogger.Add(level, message, source, forced);

            // Cleanup runs after the write; the new day file counts toward the maximum even while
            // it is not written yet (a store buffers messages below its minimum).
            if (rolled)
            {
                RemoveOutdatedFiles();
            }
        }

        /// <summary>
        /// Löscht die ältesten Logdateien, sobald die maximale Anzahl überschritten ist.
        /// </summary>
        private void RemoveOutdatedFiles()
        {
            if (m_MaximumFileCount > 0)
            {
                string directory = Path.GetDirectoryName(m_FileNameBase);
                string prefix = Path.GetFileNameWithoutExtension(m_FileNameBase) + "-";
                string extension = Path.GetExtension(m_FileNameBase);
                // A base name without a folder lies in the working directory.
                string[] candidates = Directory.GetFiles(directory.Length > 0 ? directory : ".", String.Format("{0}*{1}", prefix, extension));

                ArrayList fileList = new ArrayList();
                ArrayList dateList = new ArrayList();
                for (int i = 0; i < candidates.Length; i++)
                {
                    try
                    {
                        // The date is taken from the ten characters before the extension. Names
                        // that do not parse are skipped and never deleted.
                        DateTime date = DateTime.ParseExact(candidates[i].Substring(candidates[i].Length - (10 + extension.Length), 10), "yyyy-MM-dd", null);
                        fileList.Add(candidates[i]);
                        dateList.Add(date);
                    }
                    catch
                    {
                    }
                }

                string[] files = (string[])fileList.ToArray(typeof(string));
                DateTime[] dates = (DateTime[])dateList.ToArray(typeof(DateTime));
                // Sorts the files by their dates, oldest first.
                Array.Sort(dates, files);

                // Deletes from the oldest until only the maximum remains. Example: 7 files with
                // maximum 5 deletes indices 0 and 1. Failed deletions are ignored and are tried
                // again on the next roll. Today's file counts even while it is not written yet.
                int count = files.Length + (Array.IndexOf(dates, m_LastAccess.Date) < 0 ? 1 : 0);
                for (int i = 0; i + m_MaximumFileCount < count; i++)
                {
                    try
                    {
                        File.Delete(files[i]);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
