/*
 * Logs one warning through SysLogLogger to a UDP listener on a loopback port the system picks,
 * then checks that the datagram has RFC 3164's shape.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralranor.Log;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	public class SysLogLoggerTests
	{
		[Fact]
		public void SendsRfc3164Datagram()
		{
			using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (SysLogLogger logger = new SysLogLogger())
			{
				listener.Client.ReceiveTimeout = 5000;
				logger.Configure("127.0.0.1", ((IPEndPoint)listener.Client.LocalEndPoint).Port);
				logger.Add(LogLevel.Warning, "Gleis frei", "Svc");

				IPEndPoint remote = null;
				string packet = Encoding.ASCII.GetString(listener.Receive(ref remote));
				// Under RFC 3164, <12> is facility 1 × 8 + severity 4. The month is matched
				// loosely as \S+.
				Assert.Matches(@"^<12>\S+ \d\d \d\d:\d\d:\d\d Svc: Gleis frei$", packet);
			}
		}
	}
}
