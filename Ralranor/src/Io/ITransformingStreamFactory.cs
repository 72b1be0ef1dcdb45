using System.IO;

namespace Ralranor.Io
{
	/// <summary>
	/// Erzeugt einen Stream, der einen anderen Stream umhüllt und dessen Daten umformt.
	/// </summary>
	public interface ITransformingStreamFactory
	{
		/// <summary>
		/// Umhüllt <b>stream</b> mit einem umformenden Stream.
		/// </summary>
		Stream Create(Stream stream);
	}
}
