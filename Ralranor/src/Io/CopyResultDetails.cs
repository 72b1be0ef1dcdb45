namespace Ralranor.Io
{
	/// <summary>
	/// Das detailierte Ergebnis einer Kopie.
	/// </summary>
	public enum CopyResultDetails
	{
		Ok,
		SourceNotReadable,
		DestinationNotWritable
	}
}
