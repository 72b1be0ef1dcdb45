/*
 * Sends bytes across a pseudo-terminal pair that socat links under a fresh temp folder. The sender
 * is made through the factory with true and the receiver directly, and after each step the supply
 * byte is read back with DeviceIoControl: it is 1 only on the open sender and 0 on the receiver
 * and after Close. The finally block kills socat and deletes the folder even when an assertion
 * fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ralranor.Io.Serial;
using Ralranor.Native;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// SerialConnection over a pseudo-terminal pair made by socat, through the OpenNETCF and
	/// coredll stand-ins.
	/// </summary>
	public class SerialConnectionTests
	{
		private const int IOCTL_SUPPLY = 0x001B2000;	// CTL_CODE(FILE_DEVICE_SERIAL_PORT, 0x800, 0, 0)

		/// <summary>
		/// The supply state the stand-in keeps for the port (its supply code with an output byte).
		/// </summary>
		private static int Supply(IntPtr port)
		{
			// The query returns one output byte, and that byte is the supply state.
			byte[] state = new byte[1];
			int returned = 0;
			Assert.NotEqual(0, WinApi.DeviceIoControl(port, IOCTL_SUPPLY, null, 0, state, 1, ref returned, IntPtr.Zero));
			return state[0];
		}

		[Fact]
		public void SerialConnectionSendsReceivesAndSwitchesTheSupply()
		{
			string dir = Path.Combine(Path.GetTempPath(), "serial-" + Guid.NewGuid().ToString("N"));
			string near = Path.Combine(dir, "near"), far = Path.Combine(dir, "far");
			Directory.CreateDirectory(dir);
			Process socat = Process.Start(new ProcessStartInfo("socat",
				"pty,raw,echo=0,link=" + near + " pty,raw,echo=0,link=" + far) { UseShellExecute = false });
			try
			{
				// socat creates the link files only once the ptys exist. This polls for at most
				// 250 × 20 ms = 5 s and then goes on regardless, so a slow start shows up as a
				// failed Open.
				for (int i = 0; i < 250 && !(File.Exists(near) && File.Exists(far)); ++i)
				{
					Thread.Sleep(20);
				}
				ISerialConnection sender = new SerialConnectionFactory(null, near, true).Create();
				SerialConnection receiver = new SerialConnection(null, far);
				sender.Settings = new SerialConnectionSettings();
				receiver.Settings = new SerialConnectionSettings();
				ManualResetEvent received = new ManualResetEvent(false);
				receiver.DataReceived += delegate { received.Set(); };

				Assert.True(sender.Open());
				Assert.True(receiver.Open());
				Assert.Equal(SerialConnectionState.Connected, sender.State);
				Assert.Equal(1, Supply(sender.Handle));
				Assert.Equal(0, Supply(receiver.Handle));

				sender.Output = new byte[] { 1, 2, 3 };
				Assert.True(received.WaitOne(TimeSpan.FromSeconds(5)));
				MemoryStream input = new MemoryStream();
				// Input returns whatever has arrived so far, which can be fewer than three bytes,
				// so reads are gathered until three are in. An empty read sleeps 20 ms, which
				// bounds the wait at about 5 s.
				for (int i = 0; i < 250 && input.Length < 3; ++i)
				{
					byte[] bytes = receiver.Input;
					input.Write(bytes, 0, bytes.Length);
					Thread.Sleep(bytes.Length == 0 ? 20 : 0);
				}
				Assert.Equal(new byte[] { 1, 2, 3 }, input.ToArray());

				sender.ChangeSpeed(new SerialConnectionSpeed(19200));
				Assert.True(sender.Close());
				Assert.True(receiver.Close());
				Assert.Equal(SerialConnectionState.Disconnected, sender.State);
				// After Close, the port is opened again with no access rights just to query the
				// supply, which must be back to 0.
				IntPtr port = new IntPtr(WinApi.CreateFile(near, WinApi.DesiredAccess.NONE,
					WinApi.ShareModes.FILE_SHARE_READ | WinApi.ShareModes.FILE_SHARE_WRITE, IntPtr.Zero,
					WinApi.CreationDisposition.OPEN_EXISTING, 0, 0));
				Assert.Equal(0, Supply(port));
				WinApi.CloseHandle(port);
			}
			finally
			{
				socat.Kill();
				socat.WaitForExit();
				Directory.Delete(dir, true);
			}
		}
	}
}
