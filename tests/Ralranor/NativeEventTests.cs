/*
 * Checks NativeEvent, whose constructor takes manual reset first and initial state second, through
 * single and multiple waits with and without a timeout. It also checks events shared by name and
 * what Set and WaitOne do after Close. Every test closes its events in finally.
 */
using System;
using System.Threading;
using Ralranor.Threading;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// NativeEvent on the coredll stand-in (stubs/coredll).
	/// </summary>
	public class NativeEventTests
	{
		private static readonly TimeSpan Short = TimeSpan.FromMilliseconds(50);

		[Fact]
		public void ManualResetEventStaysSetUntilReset()
		{
			NativeEvent e = new NativeEvent(true, false);
			try
			{
				// The event starts unset, so the first wait times out, and once set, a manual
				// event satisfies every wait until Reset.
				Assert.False(e.WaitOne(Short));
				Assert.True(e.Set());
				Assert.True(e.WaitOne(Short));
				Assert.True(e.WaitOne());
				Assert.True(e.Reset());
				Assert.False(e.WaitOne(TimeSpan.Zero));
			}
			finally
			{
				e.Close();
			}
		}

		[Fact]
		public void AutoResetEventReleasesOneWait()
		{
			NativeEvent e = new NativeEvent(false, true);
			try
			{
				// The event starts set: the first wait takes the signal, and the second times out.
				Assert.True(e.WaitOne(Short));
				Assert.False(e.WaitOne(Short));
			}
			finally
			{
				e.Close();
			}
		}

		[Fact]
		public void WaitAnyGivesIndexOfSetEventOrTimeout()
		{
			NativeEvent[] events = { new NativeEvent(false, false), new NativeEvent(true, false), new NativeEvent(false, false) };
			try
			{
				// With none set, WaitTimeout comes back; with 1 and 2 set, the lower index wins;
				// then the untimed wait takes the auto event at 2, and a zero wait finds nothing
				// left.
				Assert.Equal(NativeEvent.WaitTimeout, NativeEvent.WaitAny(events, Short));
				events[2].Set();
				events[1].Set();
				Assert.Equal(1, NativeEvent.WaitAny(events, Short));
				events[1].Reset();
				Assert.Equal(2, NativeEvent.WaitAny(events));
				Assert.Equal(NativeEvent.WaitTimeout, NativeEvent.WaitAny(events, TimeSpan.Zero));
			}
			finally
			{
				foreach (NativeEvent e in events)
					e.Close();
			}
		}

		[Fact]
		public void WaitEndsWhenAnotherThreadSets()
		{
			NativeEvent e = new NativeEvent(false, false);
			try
			{
				// The setter sleeps first so that the wait is already in progress, and the 10
				// second limit only bounds a failing test.
				Thread setter = new Thread(() => { Thread.Sleep(100); e.Set(); });
				setter.Start();
				Assert.True(e.WaitOne(TimeSpan.FromSeconds(10)));
				setter.Join();
			}
			finally
			{
				e.Close();
			}
		}

		[Fact]
		public void NamedEventIsSharedByName()
		{
			// Both objects open the same named event; although the second asks for automatic
			// reset, both waits succeed after one Set.
			NativeEvent first = new NativeEvent(true, false, "NativeEventTests.Named");
			NativeEvent second = new NativeEvent(false, false, "NativeEventTests.Named");
			try
			{
				first.Set();
				Assert.True(second.WaitOne(Short));
				Assert.True(first.WaitOne(Short));
			}
			finally
			{
				first.Close();
				second.Close();
			}
		}

		[Fact]
		public void ClosedEventNeitherSetsNorWaits()
		{
			// After Close, Set returns false and the wait fails instead of throwing.
			NativeEvent e = new NativeEvent(true, true);
			e.Close();
			Assert.False(e.Set());
			Assert.False(e.WaitOne(Short));
		}
	}
}
