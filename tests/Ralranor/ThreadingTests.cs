/*
 * Tests ThreadBase workers, WaitableQueue, and the request types AsyncRequest, AsyncRequestManager
 * and SerializeableRequests. Each worker is a small subclass whose ThreadMethod loops on
 * CheckState, and WaitFor polls for results instead of sleeping a fixed time. The stuck-worker
 * test builds and runs a separate program under mono, so what the aborted thread throws cannot
 * reach the test host.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ralranor.Collections;
using Ralranor.Log;
using Ralranor.Threading;
using Microsoft.CSharp;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class ThreadingTests
	{
		/// <summary>A worker as CGCom's dispatcher runs: waits on the queue while Enabled.</summary>
		class QueueWorker : ThreadBase
		{
			public readonly WaitableQueue Queue = new WaitableQueue();
			/// <summary>
			/// Synchronized because the worker thread adds items while the test thread reads Count
			/// and items.
			/// </summary>
			public readonly ArrayList Taken = ArrayList.Synchronized(new ArrayList());
			public readonly ManualResetEvent Ended = new ManualResetEvent(false);

			protected override void ThreadMethod()
			{
				while (Enabled)
				{
					// Dequeuing until Count is 0 before waiting means items that arrived during
					// one pass are never left behind.
					while (Queue.Count > 0)
						Taken.Add(Queue.Dequeue());
					// The timeout is MaxValue, so only the queue's event or Stop can end this
					// wait. The test sees Ended already set right after Stop returns.
					CheckState(TimeSpan.MaxValue, new NativeEvent[] { Queue.EnqueuedEvent });
				}
				Ended.Set();
			}
		}

		/// <summary>
		/// Polls up to 200 × 10 ms = 2 s and checks once more at the end, so a condition that turns
		/// true during the last sleep still passes.
		/// </summary>
		static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++)
				Thread.Sleep(10);
			return condition();
		}

		[Fact]
		public void WorkerTakesWhatIsEnqueuedAndStops()
		{
			QueueWorker worker = new QueueWorker();
			worker.Start();
			Assert.True(worker.IsRunning);

			worker.Queue.Enqueue("a");
			worker.Queue.Enqueue("b");
			Assert.True(WaitFor(() => worker.Taken.Count == 2));
			Assert.Equal("a", worker.Taken[0]);

			worker.Stop();
			Assert.True(worker.Ended.WaitOne(0));
			Assert.False(worker.IsRunning);
		}

		[Fact]
		public void QueueEventStaysSetWhileItemsRemain()
		{
			using (WaitableQueue queue = new WaitableQueue())
			{
				queue.Enqueue("a");
				queue.Enqueue("b");
				// The event stays set while the queue holds items and is cleared only by the
				// Dequeue that empties it.
				Assert.True(queue.EnqueuedEvent.WaitOne(0));
				Assert.Equal("a", queue.Dequeue());
				Assert.True(queue.EnqueuedEvent.WaitOne(0));
				Assert.Equal("b", queue.Dequeue());
				Assert.False(queue.EnqueuedEvent.WaitOne(0));
			}
		}

		/// <summary>A worker as TcpCommunication's sender runs: CheckState tells which event woke it.</summary>
		class IndexWorker : ThreadBase
		{
			public readonly NativeEvent Work = new NativeEvent(false, false);
			/// <summary>
			/// Starts outside any event index, so reading 0 later shows that a round really ran.
			/// </summary>
			public int LastIndex = -2;
			public int Rounds;

			protected override void ThreadMethod()
			{
				int index = 0;
				// CheckState gives the position of the signalled event in the array, 0 for Work,
				// and returns false once the worker should end, which closes the loop.
				while (CheckState(TimeSpan.MaxValue, new NativeEvent[] { Work }, out index))
				{
					LastIndex = index;
					Rounds++;
				}
			}
		}

		[Fact]
		public void CheckStateReportsTheEventAndEndsOnStop()
		{
			IndexWorker worker = new IndexWorker();
			worker.Start();
			worker.Work.Set();
			Assert.True(WaitFor(() => worker.Rounds == 1));
			Assert.Equal(0, worker.LastIndex);

			// While the worker is suspended, the Set stays pending: Rounds is still 1 after 50 ms,
			// and Resume lets that signal run round 2.
			worker.Suspend();
			worker.Work.Set();
			Thread.Sleep(50);
			Assert.Equal(1, worker.Rounds);
			worker.Resume();
			Assert.True(WaitFor(() => worker.Rounds == 2));

			worker.Stop();
			Assert.False(worker.IsRunning);
		}

		[Fact]
		public void StopWithATimeoutAbortsAStuckWorkerAndTheProcessGoesOn()
		{
			// In a program of its own: the test host lives on whatever a worker thread throws.
			using (TempFolder temp = new TempFolder())
			{
				// The program is compiled against Ralranor.dll from the folder this test
				// assembly's library was loaded from. MONO_PATH points there so the built exe
				// finds the library when it runs.
				string bin = Path.GetDirectoryName(typeof(ThreadBase).Assembly.Location);
				CompilerParameters options = new CompilerParameters(new[] { Path.Combine(bin, "Ralranor.dll") }, temp["Stuck.exe"]) { GenerateExecutable = true };
				// The worker sleeps forever, and its finally sleeps another 100 ms. Stop with 100
				// ms must give up on it, and the process must still print "goes on" and exit with
				// code 0.
				CompilerResults program = new CSharpCodeProvider().CompileAssemblyFromSource(options,
					"using System; using System.Threading; class Stuck : Ralranor.Threading.ThreadBase {\n" +
					"protected override void ThreadMethod() { try { Thread.Sleep(-1); } finally { Thread.Sleep(100); } }\n" +
					"static void Main() { Stuck s = new Stuck(); s.Start(); s.Stop(TimeSpan.FromMilliseconds(100)); Thread.Sleep(500); Console.Write(\"goes on\"); } }");
				Assert.Empty(program.Errors);
				ProcessStartInfo start = new ProcessStartInfo("mono", program.PathToAssembly) { UseShellExecute = false, RedirectStandardOutput = true };
				start.EnvironmentVariables["MONO_PATH"] = bin;
				using (Process stuck = Process.Start(start))
				{
					Assert.Equal("goes on", stuck.StandardOutput.ReadToEnd());
					stuck.WaitForExit();
					Assert.Equal(0, stuck.ExitCode);
				}
			}
		}

		class Sum : AsyncRequest
		{
			public int Result;
			public bool Fail;

			public Sum(ILogger logger) : base(logger) { }

			public override void DoAsyncRequest()
			{
				if (Fail)
					throw new InvalidOperationException("failed");
				Result = 1 + 2;
			}

			public void End() { EndInternal(false); }
		}

		[Fact]
		public void RequestManagerCompletesARequestAndRejectsASecondWhilePending()
		{
			AsyncRequestManager manager = new AsyncRequestManager(new LogNull());
			Sum sum = new Sum(new LogNull());
			ManualResetEvent called = new ManualResetEvent(false);

			// The callback runs once DoAsyncRequest has finished, and the state passed here comes
			// back as AsyncState.
			IAsyncResult result = manager.BeginRequest(sum, r => called.Set(), "state");
			Assert.True(called.WaitOne(2000));
			Assert.True(result.IsCompleted);
			Assert.Equal("state", result.AsyncState);
			manager.ValidateRequest(result);
			sum.End();
			Assert.Equal(3, sum.Result);
			// A second End on the same request throws.
			Assert.Throws<InvalidOperationException>(() => sum.End());
			// A request that was never begun through this manager is rejected.
			Assert.Throws<InvalidOperationException>(() => manager.ValidateRequest(new Sum(new LogNull())));
		}

		[Fact]
		public void RequestExceptionIsThrownByEnd()
		{
			Sum sum = new Sum(new LogNull());
			sum.Fail = true;
			// Begin with no callback and no state. The exception from DoAsyncRequest is kept and
			// thrown again by End on the calling thread.
			sum.Begin(null, null);
			Assert.True(sum.AsyncWaitHandle.WaitOne());
			Assert.Throws<InvalidOperationException>(() => sum.End());
		}
			class Append : AsyncRequest
		{
			readonly ArrayList m_Order;
			readonly int m_Value;

			public Append(ArrayList order, int value) : base(new LogNull()) { m_Order = order; m_Value = value; }

			public override void DoAsyncRequest()
			{
				// Value 1 sleeps 50 ms, so if the requests ran side by side, 2 and 3 would land
				// first. The order 1, 2, 3 shows that each waited for the one before it.
				Thread.Sleep(m_Value == 1 ? 50 : 0);
				m_Order.Add(m_Value);
			}
		}

		[Fact]
		public void SerializeableRequestsRunInOrderAndRejectARequestQueuedTwice()
		{
			ArrayList order = ArrayList.Synchronized(new ArrayList());
			SerializeableRequests requests = new SerializeableRequests(new LogNull());
			CountdownEvent done = new CountdownEvent(3);
			SerializeableRequest[] all = new SerializeableRequest[3];
			for (int i = 0; i < 3; i++)
			{
				all[i] = new SerializeableRequest(new Append(order, i + 1), r => done.Signal(), "job " + i);
				Assert.Same(all[i], requests.Begin(all[i]));
			}
			// Queuing all[2] again while it is already queued returns null instead of the request.
			Assert.Null(requests.Begin(all[2]));

			// A job still waiting its turn has its state and a handle to wait on.
			Assert.Equal("job 2", all[2].AsyncState);
			// The first wait lasts until job 2 has run. The zero wait then shows that the handle
			// stays set after completion.
			Assert.True(all[2].AsyncWaitHandle.WaitOne(1000));
			Assert.True(all[2].AsyncWaitHandle.WaitOne(TimeSpan.Zero));

			// Each of the three callbacks counts the event down once.
			Assert.True(done.Wait(2000));
			Assert.Equal(new object[] { 1, 2, 3 }, order.ToArray());
			// A request that has already run is refused as well.
			Assert.Null(requests.Begin(all[0]));
		}
	}
}
