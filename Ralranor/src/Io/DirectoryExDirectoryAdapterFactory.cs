/*
 * Produces DirectoryExDirectoryAdapter objects that all share the logger given to the factory,
 * which may be null.
 */
using Ralranor.Log;

namespace Ralranor.Io
{
	/// <summary>
	/// Creates DirectoryExDirectoryAdapter-objects.
	/// </summary>
	public sealed class DirectoryExDirectoryAdapterFactory : IDirectoryFactory
	{
		#region Fields

		private ILogger m_Logger;

		#endregion Fields

		#region Constructors

		//
		// Konstruktoren
		//

		public DirectoryExDirectoryAdapterFactory (ILogger logger)
		{
			m_Logger = logger;
		}

		public DirectoryExDirectoryAdapterFactory ()
			: this(null)
		{
		}

		#endregion Constructors

		#region IDirectoryFactory

		public IDirectory Create (string directory)
		{
			// A null or empty directory name makes the adapter constructor throw.
			return new DirectoryExDirectoryAdapter (m_Logger, directory);
		}

		#endregion IDirectoryFactory
	}
}
