namespace Ralranor.Log
{
	/// <summary>
	/// Repräsentiert einen zentralen Abzweiger einer Applikation.
	/// </summary>
	public class LogGlobal
	{
		/// <summary>
		/// Der Multicast.
		/// </summary>
		private static LogMulticast m_Multicast = new LogMulticast();

		/// <summary>
		/// Gibt den Multicast zurück.
		/// </summary>
		public static LogMulticast Multicast
		{
			get
			{
				// A single multicast shared by the whole process, created with the type.
				return m_Multicast;
			}
		}
	}
}
