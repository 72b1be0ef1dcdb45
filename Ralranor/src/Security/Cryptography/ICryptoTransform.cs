using System;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Definition einer Transformation (Verschlüsselung, Kodierung, Hash).
	/// </summary>
	/// <remarks>
	/// Eine Transformation puffert unvollständige Eingabeblöcke selbst; TransformFinalBlock
	/// liefert den Rest und setzt die Transformation für die nächste Verwendung zurück.
	/// Für inputCount Eingabebytes braucht der Ausgabepuffer höchstens
	/// (inputCount / InputBlockSize + 1) * OutputBlockSize Bytes Platz.
	/// </remarks>
	public interface ICryptoTransform
	{
		/// <summary>
		/// Größe eines Eingabeblocks in Bytes.
		/// </summary>
		int InputBlockSize { get; }

		/// <summary>
		/// Größe eines Ausgabeblocks in Bytes.
		/// </summary>
		int OutputBlockSize { get; }

		/// <summary>
		/// Transformiert Daten.
		/// </summary>
		/// <returns>Anzahl der nach outputBuffer geschriebenen Bytes.</returns>
		int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

		/// <summary>
		/// Schließt die Transformation ab.
		/// </summary>
		/// <returns>Noch ausstehende Ausgabedaten (evtl. leer).</returns>
		byte[] TransformFinalBlock();
	}
}
