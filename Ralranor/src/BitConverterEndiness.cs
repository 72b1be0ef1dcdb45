namespace Ralranor
{
	/// <summary>
	/// Byte-Reihenfolge für BitConverterEx.
	/// </summary>
	public enum BitConverterEndiness
	{
		/// <summary>
		/// Niederwertigstes Byte zuerst.
		/// </summary>
		Little,
		/// <summary>
		/// Höchstwertigstes Byte zuerst.
		/// </summary>
		Big
	}
}
