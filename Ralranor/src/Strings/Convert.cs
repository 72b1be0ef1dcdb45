/*
 * Converts between strings and NUL-terminated char buffers; reading cuts at the first NUL, so
 * {'a','b','\0','x'} gives "ab".
 */
using System;

namespace Ralranor.Strings
{
	public class Convert
	{
		public static string FromCharArray(char[] charArray)
		{
			string result = new string(charArray);
			int nulIndex = result.IndexOf('\0');
			
			if (nulIndex >= 0)
			{
				result = result.Substring(0, nulIndex);
			}

			return result;
		}

		public static char[] ToCharArray(string s, int fillLength)
		{
			// Only pads with NULs; longer strings keep their full length.
			for (; s.Length < fillLength; s += "\0" ) {}
			return s.ToCharArray();
		}
	}
}
