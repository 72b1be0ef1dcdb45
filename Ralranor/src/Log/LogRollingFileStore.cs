namespace Ralranor.Log
{
    /// <summary>
    /// Implementiert einen Logger, der Fehlermeldungen solange speichert, bis Infomeldungen oder Warnings logged werden.
    /// </summary>
    public class LogRollingFileStore : LogRollingFileBase
    {
        /// <summary>
        /// Instanz des Buffered Loggers.
        /// </summary>
        private LogFileStore m_LogFileStore;

        /// <summary>
        /// Buffergröße.
        /// </summary>
        private int m_BufferSize;

        /// <summary>
        /// <see cref="LogRollingFileStore"/>.
        /// </summary>
        /// <param name="fileNameBase">Dateiname.</param>
        /// <param name="minimumLevel">Logginglevel.</param>
        /// <param name="bufferSize">Buffergröße.</param>
        /// <param name="maximumFileCount">Anazhl Dateien.</param>
        public LogRollingFileStore(string fileNameBase, LogLevel minimumLevel, int bufferSize, uint maximumFileCount)
            : base(fileNameBase, minimumLevel, maximumFileCount)
        {
            m_BufferSize = bufferSize;
        }

        /// <summary>
        /// Gibt alle Meldungen an den Buffered Logger weiter, der die niedrigeren selbst speichert.
        /// </summary>
        protected override bool PassThrough
        {
            get { return true; }
        }

        /// <summary>
        /// Erzeugt das Log-Objekt.
        /// </summary>
        /// <param name="filename">Dateiname.</param>
        /// <returns>Der Logger.</returns>
        protected internal override ILogger CreateLogFileImplementation(string filename)
        {
            // One LogFileStore is reused across rolls, so its buffer survives a day change.
            // Lower-level messages from the previous day can therefore be written into the new
            // day's file. Append true keeps existing files.
            if (m_LogFileStore == null)
                m_LogFileStore = new LogFileStore(filename, true, MinimumLevel, m_BufferSize);
            else
                m_LogFileStore.SetFilename(filename);

            return m_LogFileStore;
        }
    }
}
