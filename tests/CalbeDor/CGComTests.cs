/*
 * Tests CGCom and its TcpMessageParser. Two tests connect a CGCom to a TestStation that answers
 * every request with an empty reply, then drive it with an unasked reply and with a connection the
 * station closes. The third test feeds a byte buffer straight to the parser and reads the parsed
 * replies from a WaitableQueue.
 */
using System.Text;
using System.Threading;
using CalbeDor;
using Ralranor.Collections;
using TorraLor.Tests.CGController;
using Xunit;

namespace TorraLor.Tests.CalbeDor
{
	/// <summary>
	/// CGCom, its TCP link and message parser against a station the test plays (TestStation).
	/// </summary>
	public class CGComTests
	{
		[Fact]
		public void AReplyToNoRequestLeavesLaterRepliesFlowing()
		{
			using (TestStation station = new TestStation(request => ""))
			{
				CGCom com = new CGCom("127.0.0.1", station.Port);
				string received = "";
				com.OnDataReceive += data => { lock (station) received += data; };
				com.Start();
				// This reply arrives with no request pending. The test waits until OnDataReceive
				// has seen it, then checks that a later request still completes and CGCom returns
				// to Idle.
				station.Send("<REPLY get(1,info)>\r\n<END 0 (OK)>\r\n");
				Assert.True(EcosFixture.WaitFor(() => { lock (station) return received.Contains("get(1,info)"); }));

				com.AddRequest(1, "get", "status");

				Assert.True(EcosFixture.WaitFor(() => com.Idle));
				com.Stop();
			}
		}

		[Fact]
		public void StationClosingTheConnectionEndsTheReading()
		{
			using (TestStation station = new TestStation(request => ""))
			{
				CGCom com = new CGCom("127.0.0.1", station.Port);
				int empty = 0;
				com.OnDataReceive += data => { if (data == "") Interlocked.Increment(ref empty); };
				com.Start();

				station.Close();

				// The read that returns nothing comes once; read again, it would come without end.
				Assert.True(EcosFixture.WaitFor(() => empty > 0));
				Thread.Sleep(300);
				Assert.Equal(1, empty);
				com.Stop();
			}
		}

		[Fact]
		public void FullBufferWithCutOffLastEndTagHandsOverTheCompleteMessages()
		{
			byte[] buffer = Encoding.ASCII.GetBytes("<REPLY get(1,status)>\r\n1 status[GO]\r\n<END 0 (OK)>\r\n" +
				"<REPLY get(1,info)>\r\n<END 0 (OK)>");
			WaitableQueue responses = new WaitableQueue();
			TcpMessageParser parser = new TcpMessageParser(responses);
			parser.Start();

			// The buffer ends in an END tag without its line break, so only the status reply
			// counts as complete. ExtractCompleteMessages queues that reply and returns the length
			// of the unfinished remainder, which here is the whole second reply.
			Assert.Equal("<REPLY get(1,info)>\r\n<END 0 (OK)>".Length, parser.ExtractCompleteMessages(ref buffer, buffer.Length));

			Assert.True(EcosFixture.WaitFor(() => responses.Count > 0));
			TcpMessageReply reply = (TcpMessageReply)responses.Dequeue();
			Assert.Equal("status", reply.Parameter);
			parser.Stop();
		}
	}
}
