/*
 * Tests drive CGControl against a command station on a local port and check both sides: the
 * CGObjects the control builds, and what the station logged (m_Ecos.Logged) or now holds
 * (m_Ecos.Server.GetValue). Most tests share one fixture control, so loco and station state carry
 * over between them, and tests that change a direction set it back before they end. Replies arrive
 * asynchronously, so assertions on state that follows a reply go through WaitFor, often until
 * CGCom.Idle. Tests that call DeInit, or need their own replies, build their own control so the
 * shared one keeps running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CalbeDor;
using CGController;
using CGObjects;
using TorraLor.Tests.CalbeDor;
using Xunit;

namespace TorraLor.Tests.CGController
{
	/// <summary>
	/// The jobs of CGControl and the CGObjects it builds, against the command-station stand-in
	/// (stubs/ECoS, layout.txt) on a free port.
	/// </summary>
	public class CGControlTests : IClassFixture<EcosFixture>
	{
		/// <summary>
		/// Shared by every test of the class, together with its connection and the station's layout
		/// state.
		/// </summary>
		private readonly EcosFixture m_Ecos;

		public CGControlTests(EcosFixture ecos)
		{
			m_Ecos = ecos;
		}

		private CGControl Control
		{
			get { return m_Ecos.Control; }
		}

		/// <summary>
		/// Array.Find returns null when no loco has the id, so a wrong id fails later with a
		/// NullReferenceException rather than an assertion.
		/// </summary>
		private ECoSLok Lok(int id)
		{
			return Array.Find(Control.ECoSLokList, l => l.ID == id);
		}

		/// <summary>
		/// Tests wrap the result in Assert.True, so a condition that never comes true fails the
		/// test instead of passing unnoticed.
		/// </summary>
		private static bool WaitFor(Func<bool> condition)
		{
			return EcosFixture.WaitFor(condition);
		}

		[Fact]
		public void InitSyncsLocosAccessoriesAndS88WithNamesAndStates()
		{
			// The expected order of ids is checked as well as the set.
			Assert.Equal(new[] { 1000, 1001, 1002, 1003 }, Array.ConvertAll(Control.ECoSLokList, l => l.ID));
			Assert.Equal("BR 218 (18)", Lok(1000).ToStringName);
			Assert.Equal("Köf II", Lok(1002).Description);
			Assert.True(Lok(1002).DirectionBackwards);

			// Index 2 is the signal, so the order of the accessory list matters to this test and
			// to the ones below.
			ECoSSchaltartikel signal = Control.ECoSSchaltartikelList[2];
			Assert.Equal(3, Control.ECoSSchaltartikelList.Length);
			Assert.Equal("Signal 3 Ausfahrt (5-MM)", signal.ToString());
			Assert.Equal("PULSE", signal.Mode);
			Assert.Equal(9, signal.Symbol);

			Assert.Equal(new[] { 100, 101 }, Array.ConvertAll(Control.ECoSS88List, s => s.ID));
			Assert.Equal("S88-Modul 2 (16)", Control.ECoSS88List[1].ToString());
			// Only the low four bits are compared; 0x0005 has bits 0 and 2 set.
			Assert.Equal(0x0005, Control.ECoSS88List[1].State & 0x000F);
			Assert.False(Control.Stopped);
		}

		[Fact]
		public void DeInitReleasesViewsAndCloses()
		{
			// A separate connection, so that DeInit leaves the shared control working for the
			// other tests.
			CGControl control = m_Ecos.Connect(m_Ecos.Server.Port, 0, 0, 0, 0);
			List<string> sent = new List<string>();
			control.CGCom.OnDataSend += data => { lock (sent) sent.Add(data); };

			control.DeInit(false);

			// FindAll keeps the order in which the requests were sent, so the order of the
			// releases is asserted too.
			Assert.Equal(new[] { "release(26,view)", "release(11,view)", "release(10,view)", "release(1,view)" },
				sent.FindAll(s => s.EndsWith(",view)")));
			Assert.False(control.CGCom.Started);
			Assert.Null(control.ECoSLokList);
		}

		[Fact]
		public void DeInitBeforeTheManagerRepliesAndTwice()
		{
			// The station answers nothing, so no list is built.
			using (TestStation station = new TestStation(request => null))
			{
				// Init succeeds even though the station never replies.
				CGControl control = new CGControl("127.0.0.1", station.Port, false, false);
				string error;
				Assert.True(control.Init(out error, false, 0, 0, 0, 0), error);

				control.DeInit(false);
				// A second DeInit must not throw.
				control.DeInit(false);

				Assert.True(station.Received("release(1,view)"));
				Assert.False(control.CGCom.Started);
			}
		}

		[Fact]
		public void EmptyLinesInManagerAndMultiTractionRepliesAreSkipped()
		{
			// The loco manager lists 1000, an empty line and 1003; 1003 lists 1000, an empty line
			// and 1001.
			using (TestStation station = new TestStation(request => request == "queryObjects(10)" ? "1000\r\n\r\n1003\r\n" :
				request == "queryObjects(1003)" ? "1000\r\n\r\n1001\r\n" : ""))
			{
				CGControl control = new CGControl("127.0.0.1", station.Port, false, false);
				string error;
				Assert.True(control.Init(out error, false, 0, 0, 0, 0), error);

				// The loco list and the multi-traction members arrive in separate replies, so both
				// are awaited.
				Assert.True(WaitFor(() => control.ECoSLokList != null && control.CGCom.IsLokIsMultiTraktion(1003)));
				// The empty line in the manager reply yields no loco, and 1001 appears only as a
				// member of 1003.
				Assert.Equal(new[] { 1000, 1003 }, Array.ConvertAll(control.ECoSLokList, l => l.ID));
				Assert.True(control.CGCom.IsLokInMultiTraktion(1001));
				Assert.True(WaitFor(() => control.ECoSS88List != null && control.CGCom.Idle));
				// Requests are collected on another thread, hence the lock; the empty lines must
				// not turn into a query for id 0.
				lock (station.Requests)
					Assert.DoesNotContain("queryObjects(0)", station.Requests);
				control.DeInit(false);
			}
		}

		[Fact]
		public void LocoSpeedDirectionStopAndFunction()
		{
			ECoSLok lok = Lok(1000);

			lok.Speed = 30;
			Assert.True(m_Ecos.Logged("speed 1000 0 30"));
			Assert.True(m_Ecos.Logged("start 1000 True"));
			Assert.Equal("30", m_Ecos.Server.GetValue(1000, "speed"));

			lok.DirectionBackwards = true;
			Assert.True(WaitFor(() => lok.DirectionBackwards));
			Assert.Equal("1", m_Ecos.Server.GetValue(1000, "dir"));

			lok.Functions[3].Setting = true;
			Assert.True(WaitFor(() => lok.Functions[3].Setting));
			Assert.Equal("1", m_Ecos.Server.GetValue(1000, "func[3]"));

			lok.Stop();
			Assert.True(m_Ecos.Logged("start 1000 False"));
			// Stop sets the speed to 0 on the object at once, without waiting for a reply.
			Assert.Equal(0, lok.Speed);
			Assert.Equal("0", m_Ecos.Server.GetValue(1000, "speed"));
			// The next tests expect loco 1000 to run forwards.
			lok.DirectionBackwards = false;
		}

		[Fact]
		public void LocoFunctionsLoad()
		{
			ECoSLok lok = Lok(1000);
			lok.LoadFunctions();

			// Protocol comes from an asynchronous reply; waiting for Idle lets the function
			// replies be handled too.
			Assert.True(WaitFor(() => lok.Protocol != null && Control.CGCom.Idle));
			Assert.Equal("DCC28", lok.Protocol);
			Assert.Equal(28, lok.SpeedStepMax);
			Assert.Equal(4, lok.Functions[1].Symbol);
			Assert.Equal("switch", lok.Functions[1].Type);
			Assert.Equal(7, lok.Functions[2].Symbol);
			Assert.Equal("moment", lok.Functions[2].Type);
		}

		[Fact]
		public void AccessoryState()
		{
			ECoSSchaltartikel dkw = Control.ECoSSchaltartikelList[1];

			dkw.State = 2;

			Assert.True(m_Ecos.Logged("state 20001 0 2"));
			Assert.Equal(2, dkw.State);
			Assert.Equal("2", m_Ecos.Server.GetValue(20001, "state"));
		}

		[Fact]
		public void S88StateFollowsTheStation()
		{
			Assert.True(m_Ecos.Server.SetS88Port(100, 3, true));

			// 8 is bit 3, the port that was just set.
			Assert.True(m_Ecos.Logged("state 100 0 8"));
			Assert.Equal(8, Control.ECoSS88List[0].State);
		}

		[Fact]
		public void GlobalStopAndGo()
		{
			Control.Stopped = true;
			Assert.True(WaitFor(() => Control.Stopped));
			Assert.Equal("STOP", m_Ecos.Server.GetValue(1, "status"));

			Control.Stopped = false;
			Assert.True(WaitFor(() => !Control.Stopped));
			Assert.Equal("GO", m_Ecos.Server.GetValue(1, "status"));
		}

		[Fact]
		public void SpeedRampFromLocoIni()
		{
			// BR 89.ini: Geschwindigkeitssteuerung=1, forwards 1 s from 0 to 126 (backwards 0),
			// MaximalGeschwindigkeit=80.
			ECoSLok lok = Lok(1001);
			List<double> real = new List<double>();
			lok.OnLokSpeedRealChanged += (id, speedOld, speedNew) => { lock (real) real.Add(speedNew); };
			// Longer than the ramp takes: it runs from the change, not from the last speed reply.
			System.Threading.Thread.Sleep(700);
			Stopwatch watch = Stopwatch.StartNew();

			lok.Speed = 100;

			// SpeedSet is clamped to 80 at once while SpeedReal ramps toward it.
			Assert.Equal(80, lok.SpeedSet);
			Assert.True(WaitFor(() => lok.SpeedReal == 80 && m_Ecos.Server.GetValue(1001, "speed") == "80"));
			// At 1 s for 0 to 126 the ramp to 80 takes about 80 / 126 s, roughly 635 ms, so it
			// cannot end before 500 ms.
			Assert.True(watch.ElapsedMilliseconds >= 500, watch.ElapsedMilliseconds.ToString());
			// More than ten steps show a ramp rather than a jump, and the first step must be near
			// 0.
			lock (real)
				Assert.True(real.Count > 10 && real[0] < 10, string.Join(" ", real));
		}

		[Fact]
		public void SpeedRampBackwardsSendsTheSpeed()
		{
			// Köf II runs backwards: SpeedReal ramps to -40, the station is sent 40.
			ECoSLok lok = Lok(1002);

			lok.Speed = 40;

			Assert.True(WaitFor(() => lok.SpeedReal == -40 && m_Ecos.Server.GetValue(1002, "speed") == "40"));
		}

		[Fact]
		public void SpeedRampDirectionTimesLimitsChangesAndStop()
		{
			// Köf II.ini: backwards (as it runs) 2 s from 0 to 126, forwards no acceleration and
			// 50 % of MaximalGeschwindigkeit=80.
			ECoSLok lok = Lok(1002);
			List<double> real = new List<double>();
			lok.OnLokSpeedRealChanged += (id, speedOld, speedNew) => { lock (real) real.Add(speedNew); };
			lok.Speed = 0;
			Assert.True(WaitFor(() => lok.SpeedReal == 0 && m_Ecos.Server.GetValue(1002, "speed") == "0"));

			// A change back at once is the new target.
			lok.Speed = 63;
			lok.Speed = 0;
			// Gives a ramp toward 63 time to start before the check that it went back to 0.
			System.Threading.Thread.Sleep(300);
			Assert.True(WaitFor(() => lok.SpeedReal == 0 && m_Ecos.Server.GetValue(1002, "speed") == "0"));

			// From standstill backwards the backward time applies.
			Stopwatch watch = Stopwatch.StartNew();
			lok.Speed = 40;
			Assert.True(WaitFor(() => lok.SpeedReal == -40 && m_Ecos.Server.GetValue(1002, "speed") == "40"));
			// At 2 s for 0 to 126 the ramp to 40 takes about 635 ms.
			Assert.True(watch.ElapsedMilliseconds >= 400, watch.ElapsedMilliseconds.ToString());

			// After Stop a new speed ramps from 0.
			lok.Stop();
			Assert.True(WaitFor(() => lok.Speed == 0 && Control.CGCom.Idle));
			lock (real) real.Clear();
			lok.Speed = 30;
			Assert.True(WaitFor(() => lok.SpeedReal == -30 && m_Ecos.Server.GetValue(1002, "speed") == "30"));
			// Backwards the speeds are negative, so the first step above -10 shows the ramp
			// restarted from 0.
			lock (real)
				Assert.True(real.Count > 10 && real[0] > -10, string.Join(" ", real));

			// Forwards the limit is 50 % of 80, also above 126.
			lok.Stop();
			lok.DirectionBackwards = false;
			Assert.True(WaitFor(() => !lok.DirectionBackwards));
			lok.Speed = 127;
			// Forwards the limit is 50 % of 80, that is 40, even for a request above 126.
			Assert.Equal(40, lok.SpeedSet);
			Assert.True(WaitFor(() => m_Ecos.Server.GetValue(1002, "speed") == "40"));
			lok.Stop();
			// Restores the backward direction that the layout gives loco 1002.
			lok.DirectionBackwards = true;
			Assert.True(WaitFor(() => lok.DirectionBackwards && Control.CGCom.Idle));
		}

		[Fact]
		public void SpeedWithoutAccelerationIsSentAtOnce()
		{
			// BR 89.ini has no backward acceleration: backwards the target is sent at once.
			ECoSLok lok = Lok(1001);
			lok.DirectionBackwards = true;
			Assert.True(WaitFor(() => m_Ecos.Server.GetValue(1001, "dir") == "1"));

			lok.Speed = 30;

			Assert.True(WaitFor(() => lok.SpeedReal == -30 && m_Ecos.Server.GetValue(1001, "speed") == "30"));
		}

		[Fact]
		public void BlinkWithBlinkArgumentsToInit()
		{
			// Init got 1 s blink time and 100 ms blink frequency.
			List<string> blink = new List<string>();
			ECoSS88 s88 = Control.ECoSS88List[1];
			ECoSSchaltartikel weiche = Control.ECoSSchaltartikelList[0];
			s88.OnStateChangedEx += (id, port, state) => { lock (blink) blink.Add(string.Format("{0} {1} {2}", id, port, state)); };
			weiche.OnStateChangedEx += (id, state) => { lock (blink) blink.Add(string.Format("{0} {1}", id, state)); };

			m_Ecos.Server.SetS88Port(101, 5, true);
			weiche.State = 1;
			// Longer than the 1 s blink time, so the blinking has ended by the time of the
			// assertions.
			System.Threading.Thread.Sleep(1500);
			WaitFor(() => { lock (blink) return blink.Contains("101 5 True") && blink.Contains("20000 1"); });

			lock (blink)
			{
				List<string> port5 = blink.FindAll(b => b.StartsWith("101 5 "));
				List<string> weiche1 = blink.FindAll(b => b.StartsWith("20000 "));
				// At least five events, with the opposite state among them, show the blinking; the
				// last event is the real state.
				Assert.True(port5.Count >= 5 && port5.Contains("101 5 False"), string.Join(", ", port5));
				Assert.Equal("101 5 True", port5[port5.Count - 1]);
				// During blinking the accessory reports -1 between its states.
				Assert.True(weiche1.Count >= 5 && weiche1.Contains("20000 -1"), string.Join(", ", weiche1));
				Assert.Equal("20000 1", weiche1[weiche1.Count - 1]);
			}
		}

		[Fact]
		public void LocalSwitches()
		{
			Assert.Equal(2, Control.ECoSSchalterList.Length);
			ECoSSchalter schalter = Control.ECoSSchalterList[1];
			Assert.Equal("Schalter 002", schalter.ToString());

			schalter.State = 1;

			Assert.True(m_Ecos.Logged("state 100001 0 1"));
		}

		[Fact]
		public void EndErrorReplyRaisesOnErrorInfo()
		{
			Control.CGCom.AddRequest(1000, "get", "nosuchattribute");

			// The unknown attribute makes the station reply with an error, which is logged for
			// loco 1000.
			Assert.True(m_Ecos.Logged("error 1000 11"));
			// Waits until the error reply is handled, so that it is not mixed into the requests of
			// the next test.
			Assert.True(WaitFor(() => Control.CGCom.Idle));
		}

		[Fact]
		public void MultiTractionQueries()
		{
			// Layout: 1003 is the multi-traction of 1000 and 1001.
			Assert.True(Lok(1003).IsMultiTraktion);
			Assert.True(Lok(1000).InMultiTraktion);
			Assert.True(Lok(1001).InMultiTraktion);
			Assert.False(Lok(1002).InMultiTraktion);
			Assert.False(Lok(1000).IsMultiTraktion);
		}
	}
}
