using System;
using Ralranor.Localization;

namespace Ralranor
{
	/// <summary>
	/// Erweiterte DateTime-Struktur
	/// </summary>
	public class DateTimeEx
	{
		/// <summary>
		/// Kalenderwoche der Woche
		/// </summary>
		/// <param name="date">Datum</param>
		/// <returns>Kalenderwoche der Woche</returns>
		public static int WeekOfYear(DateTime date)
		{
			// Starts at 1 January and moves it to the Monday of week 1, following the Thursday
			// rule written below.
			DateTime currentYear = new DateTime(date.Year, 1, 1);

			// Montag der ersten Kalenderwoche finden:
			// Fällt der 1. Januar auf Fr, Sa oder So, beginnt die erste Woche am folgenden Montag,
			// ansonsten am Montag davor.
			if (currentYear.DayOfWeek == DayOfWeek.Friday || currentYear.DayOfWeek == DayOfWeek.Saturday || currentYear.DayOfWeek == DayOfWeek.Sunday)
			{
				while (currentYear.DayOfWeek != DayOfWeek.Monday)
					currentYear = currentYear.AddDays(1);
			}
			else
			{
				while (currentYear.DayOfWeek != DayOfWeek.Monday)
					currentYear = currentYear.AddDays(-1);
			}

			// Days before the first Monday belong to the last week of the previous year, the week of
			// its 31 December: 52, or 53 in years that have a week 53.
			if (date < currentYear)
				return WeekOfYear(new DateTime(date.Year - 1, 12, 31));

			// A week whose Thursday lies in the next year is week 1 of that year. Example: 29 Dec 2014
			// is a Monday, and its Thursday is 1 Jan 2015.
			if (date.AddDays(3 - ((int) date.DayOfWeek + 6) % 7).Year > date.Year)
				return 1;

			// The week number is the number of whole weeks since that Monday plus one. Example:
			// 2015 starts on a Thursday, so week 1 begins on 29 Dec 2014, and 12 Jan 2015 lies 14
			// days later, giving week 3.
			return (((int) date.Subtract(currentYear).TotalDays / 7) + 1);
		}


		/// <summary>
		/// Datum parsen
		/// </summary>
		/// <param name="datetime">Datum als Text</param>
		/// <param name="format">Format</param>
		/// <param name="parseok">Parsen erfolgreich</param>
		/// <returns>Datum</returns>
		public static DateTime Parse(string datetime, string format, out bool parseok)
		{
			// If either argument is null or the text does not match the format, parseok is false
			// and MinValue is returned. Only FormatException is caught.
			parseok = true;
			try
			{
				if (datetime != null && format != null)
					return DateTime.ParseExact(datetime, format, null);
				parseok = false;
			}
			catch (FormatException)
			{
				parseok = false;
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Tagesdatum des letzten Tages der Woche
		/// </summary>
		/// <param name="currentDate">Referenzdatum</param>
		/// <returns>Tagesdatum des letzten Tages der Woche</returns>
		public static DateTime EndDateOfWeek(DateTime currentDate)
		{
			// Sunday counts as the end of the week. Example: Wednesday (3) + 4 days gives Sunday.
			if (currentDate.DayOfWeek != DayOfWeek.Sunday)
				return currentDate.AddDays(7 - (int) currentDate.DayOfWeek);
			return currentDate;
		}

		/// <summary>
		/// Tagesdatum des letzten Tages des Monats
		/// </summary>
		/// <param name="currentDate">Referenzdatum</param>
		/// <returns>Tagesdatum des letzten Tages des Monats</returns>
		public static DateTime EndDateOfMonth(DateTime currentDate)
		{
			return new DateTime(currentDate.Year, currentDate.Month, DateTime.DaysInMonth(currentDate.Year, currentDate.Month));
		}

		/// <summary>
		/// Sekunden aus der Zeit entfernen
		/// </summary>
		/// <param name="date">Datum</param>
		/// <returns>Datum ohne Sekunden</returns>
		public static DateTime RemoveSeconds(DateTime date)
		{
			// Also drops milliseconds, because they are not passed to the new value.
			return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
		}

		/// <summary>
		/// Zeit entfernen
		/// </summary>
		/// <param name="date">Datum</param>
		/// <returns>Datum ohne Zeit</returns>
		public static DateTime RemoveTime(DateTime date)
		{
			// The Kind of the input date is not carried over.
			return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
		}

		/// <summary>
		/// Überprüft, ob das Datum plausibel ist
		/// </summary>
		/// <param name="currentDate">Datum</param>
		/// <returns>plausibel</returns>
		public static bool IsPlausibleSystemDate(DateTime currentDate)
		{
			// Check, ob aktuelles Datum vor bekanntem Inbetriebnahmedatum liegt
			if (currentDate < new DateTime(2008, 6, 5))
				return false;
			return true;
		}

		/// <summary>
		/// Monatsbezeichnung
		/// </summary>
		/// <param name="currentDate">Datum</param>
		/// <param name="shortName">Kurzform</param>
		/// <returns>Monatsbezeichnung</returns>
		public static string GetMonthName(DateTime currentDate, bool shortName)
		{
			return GetMonthName(currentDate.Month, shortName);
		}

		/// <summary>
		/// Monatsbezeichnung
		/// </summary>
		/// <param name="currentMonth">Monat</param>
		/// <param name="shortName">Kurzform</param>
		/// <returns>Monatsbezeichnung</returns>
		public static string GetMonthName(int currentMonth, bool shortName)
		{
			switch (currentMonth)
			{
				case  1: return shortName ? "Jan." : "Januar"; 
				case  2: return shortName ? "Feb." : "Februar"; 
				case  3: return shortName ? "Mrz." : "März"; 
				case  4: return shortName ? "Apr." : "April"; 
				// "Mai" has no shorter form, so shortName is ignored for May.
				case  5: return "Mai";
				case  6: return shortName ? "Jun." : "Juni"; 
				case  7: return shortName ? "Jul." : "Juli"; 
				case  8: return shortName ? "Aug." : "August"; 
				case  9: return shortName ? "Sep." : "September"; 
				case 10: return shortName ? "Okt." : "Oktober"; 
				case 11: return shortName ? "Nov." : "November"; 
				case 12: return shortName ? "Dez." : "Dezember"; 
			}
			// Values outside 1 to 12 give "???" and never throw.
			return "???";
		}
	}
}
