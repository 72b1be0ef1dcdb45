namespace Ralranor.Io
{
	/// <summary>
	/// Das detailierte Ergebnis eines Inhaltsvergleichs.
	/// </summary>
	public enum CompareContentResultDetails
	{
		Ok,
		FirstSourceNotReadable,
		SecondSourceNotReadable
	}
}
