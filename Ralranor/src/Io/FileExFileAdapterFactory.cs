namespace Ralranor.Io
{
	/// <summary>
	/// Factory für FileEx-FileAdapter
	/// </summary>
	public sealed class FileExFileAdapterFactory : IFileFactory
	{
		/// <summary>
		/// May be null; each adapter then falls back to a LogNull logger.
		/// </summary>
		private Ralranor.Log.ILogger m_Logger;

		/// <summary>
		/// Erstellt eine neue Factory
		/// </summary>
		/// <param name="logger">Logger</param>
		public FileExFileAdapterFactory( Ralranor.Log.ILogger logger )
		{
			m_Logger = logger;
		}

		/// <summary>
		/// Erstellt eine neue Factory
		/// </summary>
		public FileExFileAdapterFactory() : this( null )
		{
		}

		#region IFileFactory Members

		/// <summary>
		/// Liefert eine neue File-Instanz, die die für dieses Betriebssystem
		/// besten Datei-Funktionen benutzt.
		/// </summary>
		/// <param name="filename">der Dateiname</param>
		public IFile Create( string filename )
		{
			// Name checks happen in the adapter constructor, so null or empty names throw here.
			return new FileExFileAdapter( m_Logger, filename );
		}

		#endregion
	}
}
