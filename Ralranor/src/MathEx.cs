using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Ralranor
{
	/// <summary>
	/// Erweiterte Math-Struktur
	/// </summary>
	public class MathEx
	{
		/// <summary>
		/// Abrunden auf die nächste 10
		/// </summary>
		/// <param name="NumberToRound">Zahl die gerundet werden soll</param>
		/// <returns>Gerundete Zahl</returns>
		public static int Abrunden10(int NumberToRound)
		{
			// Integer division rounds towards zero, so -17 becomes -10 and 17 becomes 10.
			int temp = NumberToRound / 10; 
			return temp*10;
		}

		/// <summary>
		/// Genauigkeit für Betrag angeben
		/// </summary>
		/// <param name="NumberToRound">Zahl die gerundet werden soll</param>
		/// <param name="digit">Anzahl der Nachkommastellen</param>
		/// <returns>Gerundete Zahl</returns>
		public static decimal RoundKaufmann(decimal NumberToRound, int digit)
		{
			if (NumberToRound > 0 && digit > 0)
			{
				// Adds half a unit before cutting off the rest, which rounds halves upwards. The
				// scale is ten to the power of digit. Example: digit 1 turns 2.35 into 2.4 by
				// 2.4*10 = 24, then 24/10.
				decimal scale = (decimal) Math.Pow(10, digit);
				NumberToRound = NumberToRound + (new decimal(5) / (scale * 10));

				int roundto = (int) (NumberToRound * scale); 

				return (((decimal) roundto) / scale);
			}
			else
				return Math.Round(NumberToRound, digit);
		}

		/// <summary>
		/// Konvertiert einen String in einen Geldbetrag.
		/// </summary>
		/// <param name="text">Geldbetrag als String (z.B. "1.456,23")</param>
		/// <param name="value">Geldbetrag (z.B. 1456,23)</param>
		/// <param name="decimalSeparatorIndex">Index des Dezimaltrenners.</param>
		/// <param name="culture">Kultur</param>
		public static bool ToMoney(string text, out decimal value, out int decimalSeparatorIndex, CultureInfo culture)
		{
			if (text == null)
				throw new ArgumentNullException("text", "Ungültige Eingabe");

			// Either ',' or '.' counts as the decimal separator. Both together are rejected, so a
			// thousands separator such as "1.456,23" is not accepted.
			bool containsComma = text.IndexOf(',') >= 0;
			bool containsPoint = text.IndexOf('.') >= 0;
			if (containsComma && containsPoint)
			{
				// "," oder "." darf nicht gleichzeitig im String vorkommen
				value = 0;
				decimalSeparatorIndex = -1;
				return false;
			}

			//	Komma oder Punkt als imaginäres Kultur-Decimaltrennzeichen erlauben!
			if (containsComma)
				text = text.Replace(",", culture.NumberFormat.NumberDecimalSeparator);
			else if (containsPoint)
				text = text.Replace(".", culture.NumberFormat.NumberDecimalSeparator);

			try
			{
				// Thousands separators are not allowed, so a second separator of the same kind
				// makes parsing fail.
				value = decimal.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, culture);
			}
			catch (FormatException)
			{
				value = 0;
				decimalSeparatorIndex = -1;
				return false;
			}
			catch (OverflowException)
			{
				value = 0;
				decimalSeparatorIndex = -1;
				return false;
			}

			decimalSeparatorIndex = text.IndexOf(culture.NumberFormat.NumberDecimalSeparator);
			// More than two decimals is refused, but value is already filled in. Example: in
			// "1,234" the separator is at index 1, 1+1+2 = 4 is not < 5, so it fails.
			if (decimalSeparatorIndex >= 0 && (decimalSeparatorIndex + 1) + 2 < text.Length)
			{
				// Es darf nicht mehr als 2 Nachkommastellen geben.
				return false;
			}

			return true;
		}

		public static bool ToMoney(string text, out decimal value, out int decimalSeparatorIndex)
		{
			return ToMoney(text, out value, out decimalSeparatorIndex, CultureInfo.CurrentCulture);
		}

		public static bool ToMoney(string text, out decimal value)
		{
			int decimalSeparatorIndex;
			return ToMoney(text, out value, out decimalSeparatorIndex, CultureInfo.CurrentCulture);
		}

		private const string NumericRegexExpression = @"^[-]{0,1}[\d]+$";
		private static Regex m_NumericRegex;

		public static bool IsNumericValue(string inputValue)
		{
			return IsNumericValue(inputValue, true);
		}
		
		public static bool IsNumericValue(string inputValue, bool allowNegative)
		{
			if (inputValue != null)
			{
				// The regex is created lazily and shared. It allows one leading minus sign and at
				// least one digit, no spaces and no separators.
				if (m_NumericRegex == null)
					m_NumericRegex = new Regex(NumericRegexExpression, RegexOptions.Compiled);

				if (m_NumericRegex.Match(inputValue).Success)
					return allowNegative || (!allowNegative && !inputValue.StartsWith("-"));
			}
			return false;
		}
	}
}
