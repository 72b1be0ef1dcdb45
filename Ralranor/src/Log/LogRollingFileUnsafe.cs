namespace Ralranor.Log
{
    /// <summary>
    /// Rollable Logfile, ohne eine exklusive Sperre auf die Logdatei zu setzen (z.B. für Bildwiedergabe).
    /// </summary>
    public class LogRollingFileUnsafe : LogRollingFileBase
    {
        /// <summary>
        /// Instanz des Loggers.
        /// </summary>
        private LogFile m_LogFile;

        /// <summary>
        /// <see cref="LogRollingFileUnsafe"/>.
        /// </summary>
        /// <param name="fileNameBase">Dateiname.</param>
        /// <param name="minimumLevel">Logginglevel.</param>
        /// <param name="maximumFileCount">Anazhl Datei.</param>
        public LogRollingFileUnsafe(string fileNameBase, LogLevel minimumLevel, uint maximumFileCount)
            : base(fileNameBase, minimumLevel, maximumFileCount)
        {
        }

        /// <summary>
        /// Erzeugt das Log-Objekt.
        /// </summary>
        /// <param name="filename">Dateiname.</param>
        /// <returns>Der Logger.</returns>
        protected internal override ILogger CreateLogFileImplementation(string filename)
        {
            // The field is typed LogFile but holds a LogFileUnsafe. SetFilename comes from
            // LogFile, so a roll only changes the file name and existing files are kept.
            if (m_LogFile == null)
                m_LogFile = new LogFileUnsafe(filename, true, MinimumLevel);
            else
                m_LogFile.SetFilename(filename);

            return m_LogFile;
        }
    }
}
