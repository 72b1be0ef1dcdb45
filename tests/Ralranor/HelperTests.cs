/*
 * Calls the static helpers for dates, array comparison, rounding, money parsing and argument
 * checks with fixed inputs and compares their results.
 */
using System;
using System.Collections;
using System.Globalization;
using Ralranor;
using Ralranor.Infrastructure;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class HelperTests
	{
		[Fact]
		public void DateTimeExWeeksMonthsAndParse()
		{
			// Weeks start on Monday and week 1 holds the year's first Thursday, so the second
			// Monday of a year that begins on a Thursday falls in week 3.
			Assert.Equal(3, DateTimeEx.WeekOfYear(new DateTime(2015, 1, 12)));
			Assert.Equal(1, DateTimeEx.WeekOfYear(new DateTime(2015, 1, 1)));
			// 1 Jan 2016 is a Friday: it still belongs to the previous year's last week, 2015's week 53.
			Assert.Equal(53, DateTimeEx.WeekOfYear(new DateTime(2016, 1, 1)));
			// A year that begins on a Sunday puts that day in week 52 of the year before.
			Assert.Equal(52, DateTimeEx.WeekOfYear(new DateTime(2017, 1, 1)));
			// 29 Dec 2014 is the Monday of 2015's week 1.
			Assert.Equal(1, DateTimeEx.WeekOfYear(new DateTime(2014, 12, 29)));
			// A week ends on Sunday, so a Wednesday maps to the date four days later, and the
			// month end takes the extra day of a leap-year February.
			Assert.Equal(new DateTime(2015, 1, 18), DateTimeEx.EndDateOfWeek(new DateTime(2015, 1, 14)));
			Assert.Equal(new DateTime(2012, 2, 29), DateTimeEx.EndDateOfMonth(new DateTime(2012, 2, 3)));
			Assert.Equal(new DateTime(2015, 1, 14, 10, 20, 0), DateTimeEx.RemoveSeconds(new DateTime(2015, 1, 14, 10, 20, 33)));
			Assert.False(DateTimeEx.IsPlausibleSystemDate(new DateTime(2008, 6, 4)));
			// A month outside 1 to 12 gives a placeholder text rather than an exception.
			Assert.Equal("Mrz.", DateTimeEx.GetMonthName(3, true));
			Assert.Equal("???", DateTimeEx.GetMonthName(13, false));

			bool ok;
			// When the text does not fit the format, Parse returns DateTime.MinValue and reports
			// the failure through ok instead of throwing.
			Assert.Equal(new DateTime(2014, 12, 31), DateTimeEx.Parse("31.12.2014", "dd.MM.yyyy", out ok));
			Assert.True(ok);
			Assert.Equal(DateTime.MinValue, DateTimeEx.Parse("2014-12-31", "dd.MM.yyyy", out ok));
			Assert.False(ok);
		}

		[Fact]
		public void ArrayExComparesArraysOfAnyRank()
		{
			Assert.True(ArrayEx.Compare(new int[,] { { 1, 2 }, { 3, 4 } }, new int[,] { { 1, 2 }, { 3, 4 } }));
			Assert.False(ArrayEx.Compare(new int[,] { { 1, 2 }, { 3, 4 } }, new int[,] { { 1, 2 }, { 3, 5 } }));
			// Compare checks the shape as well as the values: the 2x3 and 3x2 arrays hold the same
			// six numbers in the same order and still differ.
			Assert.False(ArrayEx.Compare(new int[,] { { 1, 2, 3 }, { 4, 5, 6 } }, new int[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } }));
			// Null elements at the same position count as equal.
			Assert.True(ArrayEx.Compare((Array)new string[] { "a", null }, new string[] { "a", null }));
		}

		[Fact]
		public void MathExRoundsAndParsesMoney()
		{
			// A trailing 5 rounds up: 2.35 to one place gives 2.4, while 2.34 gives 2.3.
			Assert.Equal(2.4m, MathEx.RoundKaufmann(2.35m, 1));
			Assert.Equal(2.3m, MathEx.RoundKaufmann(2.34m, 1));
			Assert.Equal(1.24m, MathEx.RoundKaufmann(1.235m, 2));
			// Abrunden10 moves toward zero to a multiple of ten, so -17 gives -10 and not -20.
			Assert.Equal(-10, MathEx.Abrunden10(-17));

			decimal value;
			int index;
			CultureInfo de = new CultureInfo("de-DE");
			// Even under de-DE, 12.5 is taken as twelve and a half, and index comes back as 2,
			// which is where the dot stands.
			Assert.True(MathEx.ToMoney("12.5", out value, out index, de));
			Assert.Equal(12.5m, value);
			Assert.Equal(2, index);
			// Grouped thousands, a comma followed by three digits, and text without digits are all
			// refused.
			Assert.False(MathEx.ToMoney("1.456,23", out value, out index, de));
			Assert.False(MathEx.ToMoney("1,234", out value, out index, de));
			Assert.False(MathEx.ToMoney("abc", out value, out index, de));

			// With false as the second argument a leading minus is rejected, and an inner space
			// makes the text non-numeric.
			Assert.True(MathEx.IsNumericValue("-12"));
			Assert.False(MathEx.IsNumericValue("-12", false));
			Assert.False(MathEx.IsNumericValue("1 2"));
		}

		[Fact]
		public void EnsureThrowsOnBadArguments()
		{
			// The exception carries the given name as ParamName.
			Assert.Equal("host", Assert.Throws<ArgumentNullException>(() => Ensure.ArgumentNotNull(null, "host")).ParamName);
			Assert.Throws<ArgumentException>(() => Ensure.ArgumentNotNullOrEmptyString("", "name"));
			Assert.Throws<ArgumentException>(() => Ensure.ArgumentNotNullOrEmptyCollection(new ArrayList(), "list"));
			Assert.Throws<ArgumentOutOfRangeException>(() => Ensure.ArgumentWithinRange(11, 1, 10, "n"));
			// The range bounds are inclusive: 10 within 1 to 10 passes, while 11 throws.
			Ensure.ArgumentWithinRange(10, 1, 10, "n");
			Assert.Throws<ArgumentException>(() => Ensure.ListContainsNotNull(new object[] { "a", null }, "filter"));
			// An empty list passes, because only null entries are refused.
			Ensure.ListContainsNotNull(new object[0], "filter");
			Assert.Throws<ObjectDisposedException>(() => Ensure.NotDisposed(true, "logger"));
		}
	}
}
