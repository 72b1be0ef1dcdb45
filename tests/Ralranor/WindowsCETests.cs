/*
 * Exercises PowerOffLock, TaskBarHelper and ServiceManager through the coredll functions they
 * call. IsWindowVisible is imported here only to observe the task bar. The work area is read with
 * SystemParametersInfo and compared to Screen, and the service state is read through reflection.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Ralranor.Native;
using Ralranor.WindowsCE;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// PowerOffLock, TaskBarHelper and ServiceManager on the coredll stand-in (stubs/coredll).
	/// </summary>
	public class WindowsCETests
	{
		[DllImport("coredll.dll")]
		private static extern int IsWindowVisible(IntPtr hWnd);

		[Fact]
		public void PowerOffLockSerializesTwoHolders()
		{
			ManualResetEvent secondHolds = new ManualResetEvent(false);
			PowerOffLock first = new PowerOffLock("first");
			Thread second = new Thread(() =>
			{
				using (new PowerOffLock("second"))
				{
					secondHolds.Set();
				}
			});
			second.Start();
			// No signal within 100 ms shows that the second lock's constructor is blocked while
			// the first lock is held.
			Assert.False(secondHolds.WaitOne(100));
			first.Dispose();
			Assert.True(secondHolds.WaitOne(TimeSpan.FromSeconds(5)));
			second.Join();
		}

		[Fact]
		public void TaskBarHelperHidesAndShowsTheTaskBar()
		{
			IntPtr taskBar = WinApi.FindWindow("HHTaskBar", null);
			Assert.NotEqual(IntPtr.Zero, taskBar);
			// Before Init, DisableTaskBar fails and returns false.
			Assert.False(TaskBarHelper.DisableTaskBar(true));
			TaskBarHelper.Init();

			Assert.True(TaskBarHelper.DisableTaskBar(true));
			Assert.Equal(0, IsWindowVisible(taskBar));
			// With the bar hidden, the work area's bottom edge equals the full screen height.
			// Shown again, it equals WorkingArea's height.
			Assert.Equal(Screen.PrimaryScreen.Bounds.Height, WorkArea()[3]);

			Assert.True(TaskBarHelper.DisableTaskBar(false));
			Assert.NotEqual(0, IsWindowVisible(taskBar));
			Assert.Equal(Screen.PrimaryScreen.WorkingArea.Height, WorkArea()[3]);
		}

		/// <summary>
		/// left, top, right, bottom (SPI_GETWORKAREA).
		/// </summary>
		private static int[] WorkArea()
		{
			byte[] rect = new byte[16];
			Assert.NotEqual(0, WinApi.SystemParametersInfo(48, 0, rect, 0));
			// The buffer holds four consecutive 32-bit integers, read at offsets 0, 4, 8 and 12.
			return new int[] { BitConverter.ToInt32(rect, 0), BitConverter.ToInt32(rect, 4), BitConverter.ToInt32(rect, 8), BitConverter.ToInt32(rect, 12) };
		}

		[Fact]
		public void ServiceManagerStartsAndStopsAService()
		{
			ServiceManager services = new ServiceManager();
			// Registering also starts the service, so its state is ON right away.
			Assert.True(services.RegisterServiceDevice("TST", "TST0:", "tst.dll", 0));
			Assert.Equal("SERVICE_STATE_ON", State(services, "TST0:"));
			Assert.True(services.StopServiceDevice("TST0:", 0));
			Assert.Equal("SERVICE_STATE_OFF", State(services, "TST0:"));
			Assert.True(services.StartServiceDevice("TST0:"));
			Assert.Equal("SERVICE_STATE_ON", State(services, "TST0:"));

			Assert.True(services.DeregisterServiceDevice("TST", "TST0:"));
			Assert.Equal("SERVICE_STATE_UNKNOWN", State(services, "TST0:"));
			// Once deregistered, the service cannot be started again.
			Assert.False(services.StartServiceDevice("TST0:"));
		}

		/// <summary>
		/// The service state as ServiceManager reads it (its private GetServiceDeviceState).
		/// </summary>
		private static string State(ServiceManager services, string serviceName)
		{
			// If the private method is renamed, get is null and Invoke fails with a
			// NullReferenceException.
			MethodInfo get = typeof(ServiceManager).GetMethod("GetServiceDeviceState", BindingFlags.NonPublic | BindingFlags.Instance);
			return get.Invoke(services, new object[] { serviceName }).ToString();
		}
	}
}
