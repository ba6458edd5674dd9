// Stand-in for the map server: starts it on 127.0.0.1 at the port given on the command line.
using System;
using System.Threading;

namespace MapServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: mono MapServer.exe PORT");
				return 2;
			}
			Server.Start(port);
			Console.WriteLine("Map server stand-in listening on http://127.0.0.1:{0}/ (Ctrl+C stops it)", port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
