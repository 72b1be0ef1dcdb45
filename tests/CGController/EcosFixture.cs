using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalbeDor;
using CGController;
using ECoS;

namespace TorraLor.Tests.CGController
{
	/// <summary>
	/// The command-station stand-in on a free port and one CGControl connected to it the way
	/// MainForm.ECOS_Init does, with two local switches and blink arguments (1 s, 100 ms). Before
	/// Init it writes the loco .ini files the speed ramp reads from the working directory:
	/// "BR 89.ini" (1001, forwards, no backward acceleration) and "Köf II.ini" (1002, backwards, no
	/// forward acceleration, 2 s backwards, forwards 50 % of the maximum).
	/// </summary>
	public sealed class EcosFixture : IDisposable
	{
		public static readonly string[] IniFiles = { "BR 89.ini", "Köf II.ini" };
		private static readonly string[] Acceleration = { "Vorwaerts=1\r\nBeschleunigungszeit_Rueckwaerts=0",
			"Vorwaerts=0\r\nBeschleunigungszeit_Rueckwaerts=2\r\nMaximalgeschwindigkeit_Vorwaerts=50" };

		public readonly EcosServer Server = new EcosServer();
		public readonly CGControl Control;
		/// <summary>What the CGControl and CGCom events reported, e.g. "speed 1000 0 30".</summary>
		public readonly List<string> Log = new List<string>();

		public EcosFixture()
		{
			for (int i = 0; i < IniFiles.Length; i++)
			{
				File.WriteAllText(IniFiles[i], "[Allgemein]\r\nGeschwindigkeitssteuerung=1\r\nBeschleunigungszeit_" +
					Acceleration[i] + "\r\nMaximalGeschwindigkeit=80\r\n");
			}
			Server.Start(0);
			Control = Connect(Server.Port, 2, 1, 1, 100);
		}

		/// <summary>
		/// MainForm.ECOS_Init: Init, the CGCom handlers, get(1,info) request(1,view) get(1,status),
		/// then the wait until the three lists exist and the link is idle.
		/// </summary>
		public CGControl Connect(int port, int anzahlSchalter, int blinkDauerS88, int blinkDauerSchaltartikel, int blinkFrequenz)
		{
			CGControl control = new CGControl("127.0.0.1", port, false, false);
			control.OnLokStartStopInfo += (id, started) => Add("start {0} {1}", id, started);
			control.OnLokSpeedChangedInfo += (id, speedOld, speedNew) => Add("speed {0} {1} {2}", id, speedOld, speedNew);
			control.OnObjektStateChangedInfo += (id, stateOld, stateNew) => Add("state {0} {1} {2}", id, stateOld, stateNew);

			string error;
			if (!control.Init(out error, false, anzahlSchalter, blinkDauerS88, blinkDauerSchaltartikel, blinkFrequenz))
				throw new InvalidOperationException(error);
			control.CGCom.OnErrorInfo += response => Add("error {0} {1}", ((TcpMessageReply)response).ID, ((TcpMessageReply)response).ErrorNr);

			control.CGCom.AddRequest(1, "get", "info");
			control.CGCom.AddRequest(1, "request", "view");
			control.CGCom.AddRequest(1, "get", "status");

			if (!WaitFor(() => control.ECoSLokList != null && control.ECoSSchaltartikelList != null &&
				control.ECoSS88List != null && control.CGCom.Idle))
				throw new TimeoutException("CGControl.Init did not sync");
			return control;
		}

		public void Add(string format, params object[] args)
		{
			lock (Log)
				Log.Add(string.Format(format, args));
		}

		public bool Logged(string entry)
		{
			return WaitFor(() => { lock (Log) return Log.Contains(entry); });
		}

		/// <summary>Polls for up to five seconds.</summary>
		public static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 500 && !condition(); i++)
				Thread.Sleep(10);
			return condition();
		}

		public void Dispose()
		{
			Control.DeInit(false);
			Server.Stop();
			foreach (string ini in IniFiles)
				File.Delete(ini);
		}
	}
}
