// Stand-in for the ECoS command station (not the device's code): the console wrapper around
// EcosServer. Usage: ECoS.exe [port [layout file]]  (15471 and layout.txt beside it by default).
// A line "s88 <module> <port> <0|1>" on standard input sets an S88 port as a track contact would.
using System;
using System.Threading;

namespace ECoS
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = EcosServer.DefaultPort;
			if (args.Length > 0 && !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: ECoS.exe [port [layout file]]");
				return 2;
			}
			string layout = args.Length > 1 ? args[1] : EcosServer.DefaultLayoutPath;

			EcosServer server = new EcosServer(layout);
			server.Start(port);
			Console.WriteLine("ECoS stand-in on 127.0.0.1:{0}, layout {1}", server.Port, layout);
			Console.WriteLine("Type \"s88 <module> <port> <0|1>\" to set an S88 port, e.g. s88 100 3 1");

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				int id, s88Port, value;
				if (words.Length == 0)
					continue;
				if (words.Length == 4 && words[0] == "s88" && int.TryParse(words[1], out id) &&
					int.TryParse(words[2], out s88Port) && int.TryParse(words[3], out value) &&
					(value == 0 || value == 1) && server.SetS88Port(id, s88Port, value == 1))
				{
					Console.WriteLine("{0} state[{1}]", id, server.GetValue(id, "state"));
				}
				else
				{
					Console.Error.WriteLine("not understood: {0} (s88 <module> <port> <0|1>)", line);
				}
			}

			// Standard input closed (e.g. started in the background): keep serving.
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
