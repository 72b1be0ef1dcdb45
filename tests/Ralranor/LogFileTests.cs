/*
 * Writes through the file loggers into a temporary folder and reads the lines back with code page
 * 1252. Two subclasses replace GetCurrentDate with a field that the test sets, so the rolling
 * loggers can be moved from day to day without waiting. The tests cover filtering by level,
 * appending versus starting over, buffering of lower messages until a warning, one file per day
 * and the removal of older files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ralranor.Io;
using Ralranor.Log;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// The file loggers, writing through FileStreamEx on the coredll stand-in.
	/// </summary>
	public class LogFileTests : IDisposable
	{
		private sealed class DatedRollingFile : LogRollingFile
		{
			/// <summary>
			/// The test sets this before each Add, and the logger's choice of day for the file name
			/// follows it.
			/// </summary>
			public DateTime Date;

			public DatedRollingFile(string fileNameBase, uint maximumFileCount)
				: base(fileNameBase, LogLevel.Info, maximumFileCount)
			{
			}

			protected override DateTime GetCurrentDate()
			{
				return Date;
			}
		}

		private sealed class DatedRollingFileStore : LogRollingFileStore
		{
			public DateTime Date;

			public DatedRollingFileStore(string fileNameBase)
				: base(fileNameBase, LogLevel.Warning, 10, 2)
			{
			}

			protected override DateTime GetCurrentDate()
			{
				return Date;
			}
		}

		private readonly TempFolder m_Temp = new TempFolder();

		public void Dispose()
		{
			m_Temp.Dispose();
		}

		private string[] Lines(string name)
		{
			// Code page 1252 lets the umlauts written by the logger read back as the same single
			// characters.
			return File.ReadAllLines(m_Temp[name], Encoding.GetEncoding(1252));
		}

		[Fact]
		public void LogFileAppendsFormattedLinesAndStartsOverWithoutAppend()
		{
			string path = m_Temp["app.log"];
			LogFile log = new LogFile(path, LogLevel.Info);
			// Debug lies below the Info minimum, so only two lines reach the file.
			log.Add(LogLevel.Debug, "dropped", "Src");
			log.Add(LogLevel.Info, "eins", "Src");
			log.AddFormat(LogLevel.Error, "zwei {0}", "Src", "äöü");
			Assert.Equal(2, Lines("app.log").Length);
			// A line ends with the level, the source followed by (), and the formatted message in
			// quotes.
			Assert.EndsWith("] ERROR - Src(): \"zwei äöü\"", Lines("app.log")[1]);

			// With true the file is appended to, while false starts it over, so only the new line
			// remains.
			new LogFile(path, true).Add(LogLevel.Info, "drei", "Src");
			Assert.Equal(3, Lines("app.log").Length);
			new LogFile(path, false).Add(LogLevel.Info, "vier", "Src");
			Assert.Single(Lines("app.log"));
		}

		[Fact]
		public void LogFileStoreWritesTheLastBufferedMessagesBeforeAWarning()
		{
			// Messages below Warning are only held in memory, at most the last two, so no file
			// exists yet.
			LogFileStore log = new LogFileStore(m_Temp["store.log"], true, LogLevel.Warning, 2);
			log.Add(LogLevel.Debug, "d1", "S");
			log.Add(LogLevel.Info, "d2", "S");
			log.Add(LogLevel.Debug, "d3", "S");
			Assert.False(FileEx.Exists(m_Temp["store.log"]));

			// The warning first writes the buffered d2 and d3 between START and ENDE; d1 had
			// already been pushed out, and the error follows directly.
			log.Add(LogLevel.Warning, "w", "S");
			log.Add(LogLevel.Error, "e", "S");
			string[] lines = Lines("store.log");
			Assert.Equal(6, lines.Length);
			Assert.StartsWith("   >>>START", lines[0]);
			Assert.EndsWith("INFO - S(): \"d2\"", lines[1]);
			Assert.EndsWith("DEBUG - S(): \"d3\"", lines[2]);
			Assert.StartsWith("   <<<ENDE", lines[3]);
			Assert.EndsWith("WARNING - S(): \"w\"", lines[4]);
			Assert.EndsWith("ERROR - S(): \"e\"", lines[5]);
		}

		[Fact]
		public void RollingFileWritesOneFilePerDayAndKeepsTheNewest()
		{
			// At most two files are kept: three days make three files, and the oldest is removed.
			DatedRollingFile log = new DatedRollingFile(m_Temp["app.txt"], 2);
			for (int day = 1; day <= 3; ++day)
			{
				log.Date = new DateTime(2021, 3, day, 23, 0, 0);
				log.Add(LogLevel.Info, "tag " + day, "R");
				log.Add(LogLevel.Debug, "dropped", "R");
			}
			// 23:30 still falls on the third day, so the warning goes into that day's file.
			log.Date = log.Date.AddMinutes(30);
			log.Add(LogLevel.Warning, "später", "R");

			Assert.Equal(new[] { "app-2021-03-02.txt", "app-2021-03-03.txt" },
				Directory.GetFiles(m_Temp.Path).Select(Path.GetFileName).OrderBy(n => n).ToArray());
			string[] lines = Lines("app-2021-03-03.txt");
			Assert.Equal(2, lines.Length);
			Assert.EndsWith("\"tag 3\"", lines[0]);
			Assert.EndsWith("\"später\"", lines[1]);
		}

		[Fact]
		public void RollingFileWithABareNameRollsInTheWorkingDirectory()
		{
			// A bare name makes the logger work in the current directory, and the unique name
			// keeps the cleanup to this test's files.
			string name = "roll-" + Guid.NewGuid().ToString("N");
			try
			{
				DatedRollingFile log = new DatedRollingFile(name + ".txt", 1);
				for (int day = 1; day <= 2; ++day)
				{
					log.Date = new DateTime(2021, 3, day);
					log.Add(LogLevel.Info, "tag " + day, "R");
				}
				// With a maximum of one file, the first day's file is gone once the second day has
				// been written.
				Assert.Equal(new[] { name + "-2021-03-02.txt" }, Directory.GetFiles(".", name + "*").Select(Path.GetFileName).ToArray());
			}
			finally
			{
				// The working directory is cleaned in finally, so files are removed even when the
				// assertion fails.
				foreach (string file in Directory.GetFiles(".", name + "*"))
					File.Delete(file);
			}
		}

		[Fact]
		public void RollingFileStoreBuffersLowerMessagesUntilTheMinimumIsReached()
		{
			DatedRollingFileStore log = new DatedRollingFileStore(m_Temp["store.txt"]);
			for (int day = 1; day <= 3; ++day)
			{
				log.Date = new DateTime(2021, 3, day);
				// Each day the Debug message is buffered, and the Error then writes it ahead of
				// itself between the markers, which gives four lines in the last file.
				log.Add(LogLevel.Debug, "vorher", "R");
				log.Add(LogLevel.Error, "fehler", "R");
			}

			// Each day's first message is only buffered, yet no more than the maximum of files remain.
			Assert.Equal(new[] { "store-2021-03-02.txt", "store-2021-03-03.txt" },
				Directory.GetFiles(m_Temp.Path).Select(Path.GetFileName).OrderBy(n => n).ToArray());
			string[] lines = Lines("store-2021-03-03.txt");
			Assert.Equal(4, lines.Length);
			Assert.EndsWith("\"vorher\"", lines[1]);
			Assert.EndsWith("\"fehler\"", lines[3]);
		}
	}
}
