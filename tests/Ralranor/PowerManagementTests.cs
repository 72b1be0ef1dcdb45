using System;
using System.Threading;
using Ralranor.Log;
using Ralranor.Native;
using Ralranor.PowerManagement;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// The power-off managers; PowerOffManagerNetCF talks to the driver stand-in "PMX0:" of
	/// stubs/coredll. One class, so that no two managers watch the service's events at once.
	/// </summary>
	public class PowerManagementTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

		private sealed class Notification : IPowerOffNotification
		{
			public readonly ManualResetEvent Called = new ManualResetEvent(false);
			/// <summary>While reset, HandlePowerOff does not return.</summary>
			public readonly ManualResetEvent Release = new ManualResetEvent(true);

			public void HandlePowerOff()
			{
				Called.Set();
				Release.WaitOne();
			}
		}

		/// <summary>
		/// Keeps the handled event's name the manager logs and tells when its worker thread ends.
		/// </summary>
		private sealed class Log : LoggerSkeleton
		{
			public string HandledEventName;
			public readonly ManualResetEvent WorkerClosed = new ManualResetEvent(false);

			public Log() : base(LogLevel.Trace) { }

			protected override void OnWrite(LogLevel level, bool forced, string message, string source, DateTime time)
			{
				if (message.StartsWith("Native EventName: "))
					HandledEventName = message.Substring("Native EventName: ".Length);
				if (message == "Close WorkerThread")
					WorkerClosed.Set();
			}
		}

		/// <summary>
		/// Signals a named event of the power-manager service, as the service would.
		/// </summary>
		private static void Signal(string name)
		{
			IntPtr e = WinApi.OpenEvent(Win32.EVENT_ALL_ACCESS, false, name);
			Assert.NotEqual(IntPtr.Zero, e);
			WinApi.SetEvent(e);
			WinApi.CloseHandle(e);
		}

		[Fact]
		public void DummyManagerAnswersOnlyWhileInitialised()
		{
			IPowerOffManagerFactory factory = new PowerOffManagerDummyFactory();
			IPowerOffManager manager = factory.Create();
			Assert.Same(manager, factory.Create());
			Assert.False(manager.SetIdleTimeout(1000));
			Assert.False(manager.PermitPowerOff(false));

			Assert.True(manager.Init());
			Assert.True(manager.SetIdleTimeout(1000));
			Assert.True(manager.PermitPowerOff(false));
			Assert.True(manager.PermitPowerOff(true));
			bool permitted;
			Assert.True(manager.PermittedPowerOff(out permitted));
			Assert.True(permitted);

			manager.Dispose();
			Assert.False(manager.SetIdleTimeout(1000));
		}

		[Fact]
		public void NetCFManagerKeepsDriverSettingsAndRaisesServiceEvents()
		{
			using (IPowerOffManager manager = new PowerOffManagerNetCFFactory().Create())
			{
				Assert.False(manager.SetIdleTimeout(1000));
				Assert.True(manager.Init());
				Assert.True(manager.SetIdleTimeout(1000));

				bool permitted;
				Assert.True(manager.PermitPowerOff(false));
				Assert.True(manager.PermittedPowerOff(out permitted));
				Assert.False(permitted);
				Assert.True(manager.PermitPowerOff(true));
				Assert.True(manager.PermittedPowerOff(out permitted));
				Assert.True(permitted);

				PowerManagerConfiguration configuration = new PowerManagerConfiguration();
				configuration.SystemIdleTime = 30;
				configuration.DeviceLockApproved = true;
				Assert.True(manager.Save(configuration));
				Assert.True(manager.Load(out configuration));
				Assert.Equal(30, configuration.SystemIdleTime);
				Assert.True(configuration.DeviceLockApproved);

				ManualResetEvent inactive = new ManualResetEvent(false);
				ManualResetEvent poweredOn = new ManualResetEvent(false);
				manager.InactivityTimeReached += delegate { inactive.Set(); };
				manager.PowerOn += delegate { poweredOn.Set(); };
				Signal("POWER_WATCHER_EVENT_INACTIVITY");
				Assert.True(inactive.WaitOne(Wait));
				Assert.False(poweredOn.WaitOne(0));
				Signal("POWER_WATCHER_EVENT_POWER_ON");
				Assert.True(poweredOn.WaitOne(Wait));
			}
		}

		[Fact]
		public void RegisteredNotificationIsCalledOnPowerOff()
		{
			Notification notification = new Notification();
			Log log = new Log();
			using (PowerOffManagerNetCF manager = new PowerOffManagerNetCF())
			{
				manager.Logger = log;
				Assert.True(manager.Init());
				Assert.True(manager.RegisterPowerOffNotification(notification, TimeSpan.FromMilliseconds(100)));
				Assert.False(manager.RegisterPowerOffNotification(notification, TimeSpan.FromMilliseconds(100)));
				IntPtr handled = WinApi.OpenEvent(Win32.EVENT_ALL_ACCESS, false, log.HandledEventName);
				Assert.NotEqual(IntPtr.Zero, handled);
				notification.Release.Reset();

				// The driver pulses the power-down event: a watcher that is not waiting yet misses
				// it, so power off again until the notification answers.
				int tries = 0;
				do
				{
					manager.PowerOff();
				}
				while (!notification.Called.WaitOne(50) && ++tries < 100);
				Assert.True(notification.Called.WaitOne(0));

				// Deregistered while HandlePowerOff still runs (the stop times out): the service
				// still learns when it is done.
				Assert.True(manager.DeregisterPowerOffNotification(notification));
				Assert.False(manager.DeregisterPowerOffNotification(notification));
				notification.Release.Set();
				Assert.Equal(0, WinApi.WaitForSingleObject(handled, (int)Wait.TotalMilliseconds));
				WinApi.CloseHandle(handled);

				// The same for the manager's worker: disposed while a PowerOn handler runs, it
				// ends once the handler returns.
				ManualResetEvent poweredOn = new ManualResetEvent(false);
				ManualResetEvent release = new ManualResetEvent(false);
				manager.PowerOn += delegate { poweredOn.Set(); release.WaitOne(); };
				Signal("POWER_WATCHER_EVENT_POWER_ON");
				Assert.True(poweredOn.WaitOne(Wait));
				manager.Dispose();
				release.Set();
				Assert.True(log.WorkerClosed.WaitOne(Wait));
			}
		}
	}
}
