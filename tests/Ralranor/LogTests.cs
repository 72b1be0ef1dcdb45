/*
 * Covers the stream, console and in-memory loggers, the multicast that forwards to several
 * loggers, and the filter container that rewrites message text. It also covers the exception base
 * class, which formats its chain of inner exceptions and logs itself to the global multicast. Most
 * tests log into a LogMessageStore and then inspect the messages it has kept.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Ralranor.ExceptionBase;
using Ralranor.Log;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class LogTests
	{
		static string Written(MemoryStream stream)
		{
			return Encoding.GetEncoding(1252).GetString(stream.ToArray());
		}

		[Fact]
		public void StreamLoggerWritesFormattedLinesAndDropsBelowMinimumUnlessForced()
		{
			MemoryStream stream = new MemoryStream();
			LogStream logger = new LogStream(stream, LogLevel.Warning);

			logger.Add(LogLevel.Info, "dropped", "Src");
			logger.AddFormat(LogLevel.Error, "value {0}", "Src", 42);
			// The trailing true forces a Debug message past the Warning minimum.
			logger.Add(LogLevel.Debug, "forced", "Src", true);

			string text = Written(stream);
			Assert.DoesNotContain("dropped", text);
			Assert.Contains("] ERROR - Src(): \"value 42\"", text);
			Assert.Contains("DEBUG - Src(): \"forced\"", text);
		}

		[Fact]
		public void ConsoleLoggerWritesToConsole()
		{
			TextWriter old = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				new LogConsole(LogLevel.Info).Add(LogLevel.Info, "hello", "Con");
			}
			finally
			{
				Console.SetOut(old);
			}
			Assert.Contains("INFO - Con(): \"hello\"", output.ToString());
		}

		[Fact]
		public void MulticastWritesToEveryLoggerOnceWithTheirOwnMinimum()
		{
			LogMessageStore debug = new LogMessageStore(LogLevel.Debug);
			LogMessageStore errors = new LogMessageStore(LogLevel.Error);
			// debug is passed twice yet gets each message only once, so Info and Error give 2,
			// while errors keeps only the Error.
			LogMulticast multicast = new LogMulticast(debug, errors, debug);

			multicast.Add(LogLevel.Info, "info", "M");
			multicast.Add(LogLevel.Error, "error", "M");

			Assert.Equal(2, debug.LogMessages.Count);
			Assert.Equal(1, errors.LogMessages.Count);
			Assert.Equal("error", errors.LogMessages[0].Text);
		}

		/// <summary>While a message is written, has another thread add and remove a logger of the multicast.</summary>
		class ChangingLogger : LoggerSkeleton
		{
			public LogMulticast Multicast;

			/// <summary>
			/// Changes the multicast from a second thread while this message is still being
			/// written; Join(500) limits the wait, so the test does not hang if the change has to
			/// wait for this write to finish.
			/// </summary>
			protected override void OnWrite(LogLevel level, bool forced, string message, string source, DateTime time)
			{
				Thread changer = new Thread(() => { LogNull other = new LogNull(); Multicast.Add(other); Multicast.Remove(other); });
				changer.Start();
				changer.Join(500);
			}
		}

		[Fact]
		public void MulticastLosesNoMessageWhileAnotherThreadChangesItsLoggers()
		{
			ChangingLogger changing = new ChangingLogger();
			LogMessageStore store = new LogMessageStore();
			changing.Multicast = new LogMulticast(changing, store);

			// store comes after changing in the list, so it must still get the message after the
			// list changed during the write.
			changing.Multicast.Add(LogLevel.Info, "kept", "M");

			Assert.Equal(1, store.LogMessages.Count);
		}

		class Upper : ILogMessageFilter
		{
			public string Filter(string message) { return message.ToUpper(); }
		}

		class Suffix : ILogMessageFilter
		{
			public string Filter(string message) { return message + "!"; }
		}

		[Fact]
		public void FilterContainerRunsTheCallersFiltersInOrder()
		{
			LogMessageStore store = new LogMessageStore();
			// The filters run in array order: upper case first, then the suffix, which gives ABC!;
			// a null filter is refused when the container is built.
			LogFilterContainer container = new LogFilterContainer(store, new ILogMessageFilter[] { new Upper(), new Suffix() });

			container.Add(LogLevel.Info, "abc", "F");

			Assert.Equal("ABC!", store.LogMessages[0].Text);
			Assert.Throws<ArgumentException>(() => new LogFilterContainer(store, new ILogMessageFilter[] { null }));
		}

		[Fact]
		public void MessageStoreKeepsTheNewestAndDropsInvalidLevels()
		{
			// The capacity is 2: after one, two and three only the newest two remain, and Trace as
			// a message level is dropped even though it is the minimum.
			LogMessageStore store = new LogMessageStore(2, LogLevel.Trace);

			store.Add(LogLevel.Info, "one", "S");
			store.Add(LogLevel.Warning, "two", "S");
			store.Add(LogLevel.Error, "three", "S");
			store.Add(LogLevel.Trace, "trace", "S");

			Assert.Equal(2, store.LogMessages.Count);
			Assert.Equal("two", store.LogMessages[0].Text);
			Assert.Equal(LogLevel.Error, store.LogMessages[1].Level);
			Assert.Throws<ArgumentOutOfRangeException>(() => new LogMessageStore(0));
		}

		class TestException : RalranorException
		{
			public TestException(string message, string source, Exception inner) : base(message, source, inner) { }
		}

		[Fact]
		public void ExceptionFormatsItsInnerChainOnOneLineAndOnSeveral()
		{
			// Two RalranorException layers wrap a plain framework exception.
			Exception chain = new TestException("outer", "Outer", new TestException("middle", "Middle", new InvalidOperationException("native")));

			Assert.Equal("Outer(): outer", RalranorException.Format(chain, ExceptionFormatMode.RecurseUntilFirstNative, ExceptionFormatStyle.SingleLine));
			// RecurseAll follows every inner exception and joins them with --> on one line or with
			// a newline and two spaces, and only the Ralranor layers get a Source(): prefix.
			Assert.Equal("Outer(): outer --> Middle(): middle --> native", RalranorException.Format(chain, ExceptionFormatMode.RecurseAll, ExceptionFormatStyle.SingleLine));
			Assert.Equal("Outer(): outer\n  Middle(): middle\n  native", RalranorException.Format(chain, ExceptionFormatMode.RecurseAll, ExceptionFormatStyle.MultipleLines));
		}

		[Fact]
		public void ExceptionIsLoggedToTheGlobalMulticast()
		{
			LogMessageStore store = new LogMessageStore();
			// The store is removed in finally, so the global multicast does not keep it for later
			// tests.
			LogGlobal.Multicast.Add(store);
			try
			{
				new TestException("logged", "Here", null);
			}
			finally
			{
				LogGlobal.Multicast.Remove(store);
			}
			// The last message is checked because other code may also log to the global multicast.
			Assert.Equal("Here(): logged", store.LogMessages[store.LogMessages.Count - 1].Text);
		}
	}
}
