using System;

namespace Ralranor.Security.Cryptography
{
	/// <summary>
	/// Tabellen der Base16-Kodierung (Hexadezimal).
	/// </summary>
	public sealed class Base16Transform
	{
		#region Constants
		/// <summary>
		/// Ziffer (Zeichencode) für die Werte 0 bis 15.
		/// </summary>
		public static readonly byte[] MapToHex = new byte[]
		{
			(byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7',
			(byte)'8', (byte)'9', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F'
		};

		/// <summary>
		/// Wert für jeden Zeichencode 0 bis 255; 0xFF für Zeichen, die keine Hex-Ziffer sind.
		/// Groß- und Kleinbuchstaben gelten beide.
		/// </summary>
		public static readonly byte[] MapFromHex = CreateMapFromHex();
		#endregion
		#region Implementation
		private Base16Transform()
		{
		}

		private static byte[] CreateMapFromHex()
		{
			byte[] map = new byte[256];
			for (int n = 0; n < map.Length; n++)
				map[n] = 0xFF;
			for (byte value = 0; value < MapToHex.Length; value++)
			{
				map[MapToHex[value]] = value;
				map[Char.ToLower((char)MapToHex[value])] = value;
			}
			return map;
		}
		#endregion
	}
}
