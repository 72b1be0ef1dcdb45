namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Richtung eines CryptoStream.
	/// </summary>
	public enum CryptoStreamMode
	{
		/// <summary>
		/// Gelesene Daten werden transformiert.
		/// </summary>
		Read,
		/// <summary>
		/// Geschriebene Daten werden transformiert.
		/// </summary>
		Write
	}
}
