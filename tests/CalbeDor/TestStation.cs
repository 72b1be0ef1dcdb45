using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TorraLor.Tests.CGController;

namespace TorraLor.Tests.CalbeDor
{
	/// <summary>
	/// The station played by a test on 127.0.0.1 (free port), for replies and connection ends the
	/// stand-in does not produce. It takes one client and answers each request "cmd(id,...)" with
	/// &lt;REPLY request&gt;, the value lines Lines gives for it and &lt;END 0 (OK)&gt;; where Lines
	/// gives null the request gets no reply.
	/// </summary>
	public sealed class TestStation : IDisposable
	{
		private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Func<string, string> m_Lines;
		private readonly ManualResetEvent m_Connected = new ManualResetEvent(false);
		private TcpClient m_Client;
		/// <summary>The requests received, in order.</summary>
		public readonly List<string> Requests = new List<string>();

		public TestStation(Func<string, string> lines)
		{
			m_Lines = lines;
			m_Listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		public bool Received(string request)
		{
			return EcosFixture.WaitFor(() => { lock (Requests) return Requests.Contains(request); });
		}

		/// <summary>Sends text unasked, once the client is connected.</summary>
		public void Send(string text)
		{
			WaitConnected();
			byte[] data = Encoding.UTF8.GetBytes(text);
			lock (m_Listener)
				m_Client.GetStream().Write(data, 0, data.Length);
		}

		/// <summary>Closes the connection, as a station that shuts down.</summary>
		public void Close()
		{
			WaitConnected();
			m_Client.Close();
		}

		private void WaitConnected()
		{
			if (!m_Connected.WaitOne(5000))
				throw new TimeoutException("no client connected");
		}

		private void Serve()
		{
			try
			{
				m_Client = m_Listener.AcceptTcpClient();
				m_Connected.Set();
				NetworkStream stream = m_Client.GetStream();
				byte[] buffer = new byte[4096];
				string received = "";
				int read, end;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					received += Encoding.UTF8.GetString(buffer, 0, read);
					while ((end = received.IndexOf(')')) > -1)
					{
						string request = received.Substring(0, end + 1);
						received = received.Substring(end + 1);
						lock (Requests)
							Requests.Add(request);
						string lines = m_Lines(request);
						if (lines != null)
						{
							byte[] reply = Encoding.UTF8.GetBytes("<REPLY " + request + ">\r\n" + lines + "<END 0 (OK)>\r\n");
							lock (m_Listener)
								stream.Write(reply, 0, reply.Length);
						}
					}
				}
			}
			catch (Exception)
			{
				// The client or the test closed the connection.
			}
		}

		public void Dispose()
		{
			m_Listener.Stop();
			if (m_Client != null)
				m_Client.Close();
		}
	}
}
