using Ralranor.Io;

namespace Ralranor.Log
{
    /// <summary>
    /// Rollable Logfile.
    /// </summary>
    public class LogRollingFile : LogRollingFileBase
    {
        /// <summary>
        /// Instanz des Loggers.
        /// </summary>
        private LogFile m_LogFile;
        
        /// <summary>
        /// <see cref="LogRollingFile"/>.
        /// </summary>
        /// <param name="fileNameBase">Dateiname.</param>
        /// <param name="minimumLevel">Logginglevel.</param>
        /// <param name="maximumFileCount">Anazhl Datei.</param>
        public LogRollingFile(string fileNameBase, LogLevel minimumLevel, uint maximumFileCount)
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
            // One LogFile is reused, and a roll only changes its file name. It is created with
            // append true, so switching never deletes an existing day file.
            if (m_LogFile == null)
                m_LogFile = new LogFile(filename, true, MinimumLevel);
            else
                m_LogFile.SetFilename(filename);

            return m_LogFile;
        }
    }
}
