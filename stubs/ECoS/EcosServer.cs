// Stand-in for the ECoS command station (not the device's code): a plain TCP server on
// 127.0.0.1 that answers the program's requests from the state of a small layout file, changes
// that state on "set" and pushes events to every client holding a view of the changed object.
// What it must do is read from the program's own code; see /work/shared/PROTOCOL.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ECoS
{
	/// <summary>
	/// The command-station stand-in. Start(port) listens on 127.0.0.1 (port 0: a free port, see
	/// Port); every request "cmd(id[,p1,...])" gets exactly one reply that echoes it verbatim:
	/// "&lt;REPLY request&gt;", value lines "id attr[value]", "&lt;END 0 (OK)&gt;" or
	/// "&lt;END n (text)&gt;" with n != 0 for unknown objects, commands and options.
	/// </summary>
	public class EcosServer
	{
		#region Konstanten

		/// <summary>
		/// The port the program connects to (MainForm, CGCom).
		/// </summary>
		public const int DefaultPort = 15471;

		private const string EndOK = "<END 0 (OK)>\r\n";
		private const string UnknownCommand = "10 (unknown command)";
		private const string UnknownOption = "11 (unknown option)";
		private const string UnknownObject = "15 (unknown object)";
		private const string SyntaxError = "25 (syntax error)";

		/// <summary>
		/// The managers: locos (10), accessories (11), S88 modules (26).
		/// </summary>
		private const int LocoManager = 10;
		private const int AccessoryManager = 11;
		private const int S88Manager = 26;

		#endregion

		#region Felder

		private Layout m_Layout;
		private object m_Lock = new object();
		private TcpListener m_Listener;
		private Thread m_AcceptThread;
		private List<Client> m_Clients = new List<Client>();
		private int m_Port;
		private bool m_Running;

		/// <summary>
		/// One connected client: its socket and the objects it holds a view of.
		/// </summary>
		private class Client
		{
			public TcpClient Tcp;
			public NetworkStream Stream;
			public List<int> Views = new List<int>();
		}

		#endregion

		#region Konstruktor

		/// <summary>
		/// Reads the layout (null: layout.txt beside this assembly).
		/// </summary>
		public EcosServer(string layoutPath)
		{
			m_Layout = new Layout(layoutPath ?? DefaultLayoutPath);
		}

		public EcosServer() : this(null)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// layout.txt beside this assembly.
		/// </summary>
		public static string DefaultLayoutPath
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(EcosServer).Assembly.Location), "layout.txt"); }
		}

		/// <summary>
		/// The port listened on once started.
		/// </summary>
		public int Port
		{
			get { return m_Port; }
		}

		#endregion

		#region Start / Stop

		/// <summary>
		/// Listens on 127.0.0.1:port (0 picks a free port, read it from Port).
		/// </summary>
		public void Start(int port)
		{
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
			m_Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
			m_Running = true;

			m_AcceptThread = new Thread(AcceptLoop);
			m_AcceptThread.IsBackground = true;
			m_AcceptThread.Start();
		}

		/// <summary>
		/// Stops listening and drops every client.
		/// </summary>
		public void Stop()
		{
			m_Running = false;
			if (m_Listener != null)
				m_Listener.Stop();
			lock (m_Lock)
			{
				foreach (Client client in m_Clients.ToArray())
					Drop(client);
			}
			if (m_AcceptThread != null)
				m_AcceptThread.Join(2000);
		}

		private void AcceptLoop()
		{
			while (m_Running)
			{
				TcpClient tcp;
				try
				{
					tcp = m_Listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					// Stop closed the listener.
					return;
				}
				tcp.NoDelay = true;
				Client client = new Client();
				client.Tcp = tcp;
				client.Stream = tcp.GetStream();
				lock (m_Lock)
					m_Clients.Add(client);

				Thread reader = new Thread(() => Serve(client));
				reader.IsBackground = true;
				reader.Start();
			}
		}

		private void Drop(Client client)
		{
			m_Clients.Remove(client);
			try
			{
				client.Tcp.Client.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			client.Tcp.Close();
		}

		#endregion

		#region Requests

		/// <summary>
		/// Reads requests as they come (several in one read, or one split over two reads) and
		/// answers each in arrival order.
		/// </summary>
		private void Serve(Client client)
		{
			Decoder decoder = Encoding.UTF8.GetDecoder();
			byte[] bytes = new byte[4096];
			char[] chars = new char[4096];
			StringBuilder pending = new StringBuilder();
			try
			{
				int read;
				while ((read = client.Stream.Read(bytes, 0, bytes.Length)) > 0)
				{
					pending.Append(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0));
					string request;
					while ((request = NextRequest(pending)) != null)
						Handle(client, request);
				}
			}
			catch (Exception)
			{
			}
			lock (m_Lock)
				Drop(client);
		}

		/// <summary>
		/// Takes the next complete request "cmd(...)" off the front of pending (white space
		/// between requests is skipped); null while its closing ")" has not arrived. A ")" inside
		/// quotes or brackets does not end it.
		/// </summary>
		private static string NextRequest(StringBuilder pending)
		{
			int start = 0;
			while (start < pending.Length && char.IsWhiteSpace(pending[start]))
				start++;
			pending.Remove(0, start);

			bool quoted = false;
			int depth = 0;
			for (int i = 0; i < pending.Length; i++)
			{
				char c = pending[i];
				if (c == '"')
					quoted = !quoted;
				else if (quoted)
					continue;
				else if (c == '[')
					depth++;
				else if (c == ']')
					depth--;
				else if (c == ')' && depth <= 0)
				{
					string request = pending.ToString(0, i + 1);
					pending.Remove(0, i + 1);
					return request;
				}
			}
			return null;
		}

		/// <summary>
		/// Answers one request and pushes the events its change causes (reply first).
		/// </summary>
		private void Handle(Client client, string request)
		{
			lock (m_Lock)
			{
				List<string> lines = new List<string>();
				List<string> changes = new List<string>();
				int id;
				string error = Execute(client, request, lines, changes, out id);

				StringBuilder reply = new StringBuilder();
				reply.Append("<REPLY ").Append(request).Append(">\r\n");
				if (error == null)
				{
					foreach (string line in lines)
						reply.Append(line).Append("\r\n");
					reply.Append(EndOK);
				}
				else
				{
					reply.Append("<END ").Append(error).Append(">\r\n");
				}
				Send(client, reply.ToString());

				if (error == null && changes.Count > 0)
					PushEvent(id, changes);
			}
		}

		/// <summary>
		/// Carries out one request: fills lines with the reply's value lines and changes with the
		/// value lines of what it changed. Returns null, or the error "n (text)".
		/// </summary>
		private string Execute(Client client, string request, List<string> lines, List<string> changes, out int id)
		{
			id = 0;
			int open = request.IndexOf('(');
			if (open < 1)
				return UnknownCommand;
			string command = request.Substring(0, open).Trim();
			List<string> args = SplitParameters(request.Substring(open + 1, request.Length - open - 2));
			if (!int.TryParse(args[0], out id))
				return SyntaxError;
			args.RemoveAt(0);

			bool manager = id == LocoManager || id == AccessoryManager || id == S88Manager;
			EcosObject obj = m_Layout.Find(id);
			if (obj == null && !manager)
				return UnknownObject;

			switch (command)
			{
				case "queryObjects":
					if (args.Count > 0)
						return UnknownOption;
					// A manager lists its objects, one id a line; a multi-traction lists its
					// members (layout: "members[1000 1001]"), any other object none.
					if (manager)
					{
						foreach (EcosObject o in m_Layout.Objects)
						{
							if ((id == LocoManager && o.IsLoco) || (id == AccessoryManager && o.IsAccessory) || (id == S88Manager && o.IsS88))
								lines.Add(o.ID.ToString());
						}
					}
					else if (obj.Has("members"))
						lines.AddRange(obj.Get("members").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
					return null;

				case "request":
				case "release":
					if (args.Count == 1 && args[0] == "view")
					{
						if (command == "release")
							client.Views.Remove(id);
						else if (!client.Views.Contains(id))
							client.Views.Add(id);
						return null;
					}
					if (obj != null && !obj.IsStation && args.Count > 0 && args[0] == "control" &&
						(args.Count == 1 || (args.Count == 2 && args[1] == "force" && command == "request")))
						return null;
					return UnknownOption;

				case "get":
					if (obj == null || args.Count == 0)
						return UnknownOption;
					foreach (string key in args)
					{
						if (obj.IsStation && key == "info")
						{
							foreach (string infoKey in obj.Keys)
							{
								if (infoKey != "status")
									lines.Add(obj.Line(infoKey));
							}
						}
						else if (obj.Has(key))
							lines.Add(obj.Line(key));
						else
							return UnknownOption;
					}
					return null;

				case "set":
					if (obj == null || args.Count == 0)
						return UnknownOption;
					// All parameters are checked before any is applied.
					List<string> keys = new List<string>();
					List<string> values = new List<string>();
					foreach (string arg in args)
					{
						string key, value;
						if (obj.IsStation && (arg == "go" || arg == "stop"))
						{
							key = "status";
							value = arg.ToUpper();
						}
						else if (obj.IsLoco && arg == "stop")
						{
							key = "speed";
							value = "0";
						}
						else if (obj.IsStation || !EcosObject.SplitAttribute(arg, out key, out value) || value == null || !obj.Has(key))
							return UnknownOption;
						keys.Add(key);
						values.Add(value);
					}
					for (int i = 0; i < keys.Count; i++)
					{
						obj.Set(keys[i], values[i]);
						changes.Add(obj.Line(keys[i]));
					}
					return null;

				default:
					return UnknownCommand;
			}
		}

		/// <summary>
		/// Splits "1000,control,force" at the commas outside quotes and brackets:
		/// "1000,func[3,1]" gives "1000" and "func[3,1]". Parameters are trimmed.
		/// </summary>
		private static List<string> SplitParameters(string text)
		{
			List<string> result = new List<string>();
			bool quoted = false;
			int depth = 0;
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"')
					quoted = !quoted;
				else if (quoted)
					continue;
				else if (c == '[')
					depth++;
				else if (c == ']')
					depth--;
				else if (c == ',' && depth <= 0)
				{
					result.Add(text.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			result.Add(text.Substring(start).Trim());
			return result;
		}

		#endregion

		#region Events

		/// <summary>
		/// Sends "&lt;EVENT id&gt;", the value lines and "&lt;END 0 (OK)&gt;" to every client holding
		/// a view of the object. Call with m_Lock held.
		/// </summary>
		private void PushEvent(int id, List<string> lines)
		{
			StringBuilder message = new StringBuilder();
			message.Append("<EVENT ").Append(id).Append(">\r\n");
			foreach (string line in lines)
				message.Append(line).Append("\r\n");
			message.Append(EndOK);

			foreach (Client client in m_Clients.ToArray())
			{
				if (client.Views.Contains(id))
					Send(client, message.ToString());
			}
		}

		/// <summary>
		/// Writes one whole message (UTF-8); a client that cannot be written to is dropped. Call
		/// with m_Lock held.
		/// </summary>
		private void Send(Client client, string message)
		{
			try
			{
				byte[] data = Encoding.UTF8.GetBytes(message);
				client.Stream.Write(data, 0, data.Length);
			}
			catch (Exception)
			{
				Drop(client);
			}
		}

		/// <summary>
		/// Sets or clears one port of an S88 module, as a track contact would, and pushes the new
		/// state to its viewers. False for an unknown module or port.
		/// </summary>
		public bool SetS88Port(int id, int port, bool occupied)
		{
			lock (m_Lock)
			{
				EcosObject obj = m_Layout.Find(id);
				int ports;
				if (obj == null || !obj.IsS88 || !int.TryParse(obj.Get("ports"), out ports) || port < 0 || port >= ports)
					return false;

				int state = 0;
				try
				{
					string hex = obj.Get("state");
					state = Convert.ToInt32(hex.Substring(hex.IndexOf('x') + 1), 16);
				}
				catch (Exception)
				{
				}
				state = occupied ? state | (1 << port) : state & ~(1 << port);
				obj.Set("state", string.Format("0x{0:X4}", state));
				PushEvent(id, new List<string> { obj.Line("state") });
				return true;
			}
		}

		/// <summary>
		/// The current value of one attribute ("speed", "func[3]"), as the station would send it
		/// inside the brackets; null when the object or attribute is unknown.
		/// </summary>
		public string GetValue(int id, string key)
		{
			lock (m_Lock)
			{
				EcosObject obj = m_Layout.Find(id);
				return obj == null ? null : obj.Get(key);
			}
		}

		#endregion
	}
}
