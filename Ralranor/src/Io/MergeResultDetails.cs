namespace Ralranor.Io
{
	/// <summary>
	/// Das detailierte Ergebnis eines Merges (siehe DirectoryHelper.Merge).
	/// </summary>
	public enum MergeResultDetails
	{
		Ok,
		FirstSourceDirectoryNotReadable,
		SecondSourceDirectoryNotReadable,
		DestinationDirectoryNotWritable,
		Conflict
	}
}
