using System;
using System.Text;
using OpenNETCF.Runtime.InteropServices;

namespace Ralranor.Runtime.InteropServices
{
	/// <summary>
	/// Bietet Helfer-Routinen für Strukturen (Packed Struktur) an.
	/// </summary>
	public class StructureHelper
	{
		#region Attributes		
		/// <summary>
		/// Largest boundary a field is aligned to; bigger types are still placed on 4-byte
		/// boundaries.
		/// </summary>
		private const int Alignment=4;
		#endregion
		
		#region Implementation		
		/// <summary>
		/// Liefert den korrigierten Index unter Beachtung der Attribute einer (Packed) Struktur zurück.
		/// </summary>
		/// <param name="currentIndex">Aktueller Index</param>
		/// <param name="elementSize">Größe des Elements</param>
		/// <returns>Korrigierter Index</returns>
		private static int IndexCorrection(int currentIndex, int elementSize)
		{
            // Aligns to the smaller of element size and 4, e.g. an 8-byte value at index 6 moves
            // to 8, a 2-byte value at 5 moves to 6.
            int realalignment = Math.Min(Alignment, elementSize);
			if (currentIndex % realalignment != 0)
			{
				return currentIndex + (realalignment - (currentIndex % realalignment));	
			}
			return currentIndex;
		}
		#endregion

		#region ToByteArray
		/// <summary>
		/// Konvertiert einen 64 Bit Value (ULONGLONG bzw. unsigned long) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, ulong value)
		{
			// The value is placed after padding, so the returned end index can exceed index + 8 by
			// up to 3 bytes of gap.
			index = IndexCorrection(index, 8);
			
			//Konvertiert den Wert in einem Byte-Array
			byte[] barr = BitConverter.GetBytes(value);
			//Hängt den Inhalt des Byte-Array in das Ziel-Byte-Array
			barr.CopyTo(dest, index);

			return index + 8; 
		}

		/// <summary>
		/// Konvertiert einen 64 Bit Value (INT64 bzw. long) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, long value)
		{
			return ToByteArray(dest, index, (ulong)value);
		}

		/// <summary>
		/// Konvertiert einen 32 Bit Value (UINT32 bzw. unsigned long) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, uint value)
		{
			index = IndexCorrection(index, 4);

			//Konvertiert den Wert in einem Byte-Array
			byte[] barr=BitConverter.GetBytes(value);
			//Hängt den Inhalt des Byte-Array in das Ziel-Byte-Array
			barr.CopyTo(dest,index);

			return index + 4; 
		}

		/// <summary>
		/// Konvertiert einen 32 Bit Value (INT32 bzw. int) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, int value)
		{
			return ToByteArray(dest, index, (uint)value);
		}

		/// <summary>
		/// Konvertiert einen 16 Bit Value (UINT16 bzw. unsigned short) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest,int index, ushort value)
		{
			index = IndexCorrection(index, 2);
			//Konvertiert den Wert in einem Byte-Array
			byte[] barr=BitConverter.GetBytes(value);
			//Hängt den Inhalt des Byte-Array in das Ziel-Byte-Array
			barr.CopyTo(dest,index);
			return index+2; 
		}

		/// <summary>
		/// Konvertiert einen 16 Bit Value (INT16 bzw. short) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, short value)
		{
			return ToByteArray(dest, index, (ushort)value);
		}

		/// <summary>
		/// Konvertiert einen 8 Bit Value (UINT8 bzw. unsigned char) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, byte value)
		{
			// Bytes need no alignment, so no index correction is made.
			dest[index]=(byte)(value & (byte)0x000000ff);
			return index+1;
		}

		/// <summary>
		/// Konvertiert einen 8 Bit Value (INT8 bzw. char) in
		/// ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, char value)
		{
			// The cast keeps only the low 8 bits of the UTF-16 character.
			return ToByteArray(dest, index, (byte)value);
		}

		/// <summary>
		/// Konvertiert einen string in ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <param name="length">Länge des Strings</param>
		/// <param name="padd">Inhalt mit dem der Restbereich aufgefüllt werden soll.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte [] dest, int index, string value, int length, char padd)
		{
			// Encoding.Default is the device's ANSI code page, so non-ASCII text depends on the
			// device settings.
			return ToByteArray(dest, index, value, length, padd, Encoding.Default);
		}
		/// <summary>
		/// Konvertiert einen string (mit dem gewünschten Encoding) in einen Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <param name="length">Länge des Strings</param>
		/// <param name="padd">Inhalt mit dem der Restbereich aufgefüllt werden soll.</param>
		/// <param name="encoding">Zu verwendeneds Encoding Format</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte [] dest, int index, string value, int length, char padd, Encoding encoding)
		{
			int currentLength;
			byte [] strByteArr= encoding.GetBytes(value);
			// The field is always exactly length bytes: longer text is cut, shorter text is
			// padded; a cut may split a multi-byte character.
			currentLength=Math.Min(length, strByteArr.Length);
			//Übertragt die Informationen in das Byte-Array
			Buffer.BlockCopy(strByteArr, 0, dest, index, currentLength);
			//Füllt noch den Rest auf mit padd
			for(; currentLength<length; currentLength++)
			{
				// The padding character is cast to a byte, so only its low 8 bits are written.
				dest [index+currentLength]=(byte)padd;
			}
			return index + currentLength; 
		}
		/// <summary>
		/// Konvertiert einen string in ein Bytestream.
		/// Verwendet '\0' zur auffüllung des Restbereichs.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <param name="length">Länge des Strings</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, string value, int length)
		{
			return ToByteArray(dest, index, value, length, '\0');
		}

		/// <summary>
		/// Konvertiert einen <see cref="System.DateTime"/> in ein Bytestream.
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener <see cref="System.DateTime"/>.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, DateTime value)
		{
			// Stored as whole days since 1980-01-01 in 16 bits; e.g. 1980-01-11 gives 10. Time of
			// day is dropped and dates before 1980 or after about 2159 wrap around.
			return ToByteArray(dest, index, (ushort)(value - new DateTime(1980,1,1)).TotalDays);
		}

		/// <summary>
		/// Kopiert einen Byte-Array in den Ziel-Byte-Array
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <param name="offset">Kopier-Offset innerhalb der Quelle</param>
		/// <param name="length">Zu kopierenden Länge</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, byte[] value, int offset, int length)
		{
			// Copied without alignment; the caller must place raw blocks on the boundary the
			// native layout expects.
			Buffer.BlockCopy(value, offset, dest, index, length);
			return index + length; 
		}

		/// <summary>
		/// Kopiert einen Byte-Array in den Ziel-Byte-Array
		/// </summary>
		/// <param name="dest">Byte Array, in dem der Wert hinzugefügt werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die neue 
		/// Information gepeichert werden soll.</param>
		/// <param name="value">Hinzuzufügener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int ToByteArray(byte[] dest, int index, byte[] value)
		{
			return ToByteArray(dest, index, value, 0, value.Length);
		}
		#endregion

		#region FromByteArray
		/// <summary>
		/// Extrahiert ein 64 Bit Wert (ULONGLONG bzw unsigned long) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref ulong value)
		{
			//Betrachtet Index-Korrektur
			index = IndexCorrection(index, 8);
			value=BitConverter.ToUInt64(src, index);
			return index+8; 
		}
		/// <summary>
		/// Extrahiert ein 64 Bit Wert (INT64 bzw long) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref long value)
		{
			//Betrachtet Index-Korrektur
			index = IndexCorrection(index, 8);
			value=BitConverter.ToInt64(src, index);
			return index+8; 

		}
		/// <summary>
		/// Extrahiert ein 32 Bit Wert (UINT32 bzw unsignded long) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref uint value)
		{
			//Betrachtet Index-Korrektur
			index = IndexCorrection(index, 4);

			value=BitConverter.ToUInt32(src, index);
			return index+4; 
		}

		/// <summary>
		/// Extrahiert ein 32 Bit Wert (INT32 bzw int) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref int value)
		{
			//Betrachtet Index-Korrektur
			index = IndexCorrection(index, 4);

			value=BitConverter.ToInt32(src, index);
			return index+4; 

		}

		/// <summary>
		/// Extrahiert ein 16 Bit Wert (UINT16 bzw unsignded short) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref ushort value)
		{
			//Betrachtet Index-Korrektur
			index = IndexCorrection(index, 2);

			value=BitConverter.ToUInt16(src, index);
			return index+2; 

		}

		/// <summary>
		/// Extrahiert ein 16 Bit Wert (INT16 bzw int) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref short value)
		{
			//Betrachtet Index-Korrektur
			index = IndexCorrection(index, 2);

			value=BitConverter.ToInt16(src, index);
			return index+2; 

		}

		/// <summary>
		/// Extrahiert ein 8 Bit Wert (UINT8 bzw unsignded char) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref byte value)
		{
			value=src[index];

			return index+1; 
		}
		/// <summary>
		/// Extrahiert ein 8 Bit Wert (INT8 bzw char) aus einem
		/// Byt Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref char value)
		{
			// Decodes one byte with the default encoding; a zero byte yields '\0'.
			string strValue=null;
			int retVal=FromByteArray(src, index, ref strValue, 1, false);
			if((strValue!=null) && (strValue.Length>0))
			{
				value = strValue[0];
			}
			else
			{
				value =(char)0;
			}
			return retVal; 
			
		}

		/// <summary>
		/// Extrahiert ein String in der Länge 'length' aus einem Byte Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <param name="length">Länge des String</param>
		/// <param name="trim">Entfernt die Leerzeichen am Ende der Struktur</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref string value, int length, bool trim)
		{
			return FromByteArray(src, index, ref value, length, trim, Encoding.Default);
		}

		/// <summary>
		/// Extrahiert ein String in der Länge 'length' aus einem Byte Array, wobei die interne Kodierung mit angegeben werden kann.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <param name="length">Länge des String</param>
		/// <param name="trim">Entfernt die Leerzeichen am Ende der Struktur</param>
		/// <param name="encoding">zu verwendenste Kodierung</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref string value, int length, bool trim, Encoding encoding)
		{
			// length counts bytes, not characters; the returned index always advances by the full
			// field length whatever the string holds.
			string strTmpValue=encoding.GetString(src, index, length);
			int i=0;
			for(; i<strTmpValue.Length; i++)
			{
				// The string ends at the first null, and trimming only removes spaces before that
				// null.
				if(strTmpValue[i]==0)
				{
					break;
				}
			}

			if(trim)
			{
				for(; i>0; i--)
				{
					if(strTmpValue[i-1]!=' ')
					{
						break;
					}
				}
			}
			value=strTmpValue.Substring(0, i);
			return index+length; 

		}

		/// <summary>
		/// Extrahiert ein String in der Länge 'length' aus einem Byte Array, wobei die interne Kodierung mit angegeben werden kann.
		/// Die Leerzeichen zum Ende der Struktur werden automatisch entfernt.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <param name="length">Länge des String</param>
		/// <param name="encoding">zu verwendenste Kodierung</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref string value, int length, Encoding encoding)
		{
			return FromByteArray(src, index, ref value, length, true, encoding);
		}

		
		/// <summary>
		/// Extrahiert ein String in der Länge 'length' aus einem Byte Array.
		/// Die Leerzeichen zum Ende der Struktur werden automatisch entfernt
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <param name="length">Länge des String</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref string value, int length)
		{
			return FromByteArray(src, index, ref value, length, true, Encoding.Default);
		}

		/// <summary>
		/// Extrahiert eine DateTime (Tage seit dem 01.01.1980) aus einem Byte Array.
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref DateTime value)
		{
			ushort tmpValue=0;
			int retVal = FromByteArray(src, index, ref tmpValue);
			// Inverse of the DateTime writer; days are read as unsigned, so the result is never
			// before 1980-01-01.
			value = new DateTime(1980, 1, 1).AddDays(tmpValue);
			return retVal;
		}

		/// <summary>
		/// Extrahiert einen Byte-Array aus dem Gesamt-Byte-Array
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <param name="offset">Auslese-Offset innerhalb des Ziels</param>
		/// <param name="length">Auszulesene Länge im Ziel-Array</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref byte[] value, int offset, int length)
		{
			// The target array must already be allocated with room for offset + length bytes.
			Buffer.BlockCopy(src, index, value, offset, length);
			return index + length; 
		}

		/// <summary>
		/// Extrahiert einen Byte-Array aus dem Gesamt-Byte-Array
		/// </summary>
		/// <param name="src">Byte Array, aus der der Wert ausgelesen werden soll.</param>
		/// <param name="index">Position in dem Byte Array, an dem die Infomration erhalten ist.</param>
		/// <param name="value">Ausgelesener Wert.</param>
		/// <returns>Endposition in dem Byte Array.</returns>
		public static int FromByteArray(byte[] src, int index, ref byte[] value)
		{
			// Reads exactly as many bytes as the given array holds.
			return FromByteArray(src, index, ref value, 0, value.Length);
		}
		#endregion
		
		#region StructureHelper
		/// <summary>
		/// Erzeugt einen unbeschriebenen (vollständig mit 0 gefüllten) nativen Speicherbereich.
		/// </summary>
		/// <param name="structLength">Größe des Speicherbereichs</param>
		/// <returns>Zeiger auf den Speicherbereich</returns>
		public static IntPtr EmptyIntPtr(int structLength)
		{
			// The zero-filled copy makes the native block start cleared; the caller owns the
			// memory and must free it with the matching MarshalEx call.
			byte[] empty = new byte[structLength];
			IntPtr ip = MarshalEx.AllocHGlobal(empty.Length);
			MarshalEx.Copy(empty, 0, ip, empty.Length);
			return ip;
		}
		#endregion
	}
}
