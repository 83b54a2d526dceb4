// Stands in for the server program of the GroupLab.Networking shared dictionary, which cannot be had
// here. Usage: DictionaryServer.exe [port] (default 5100); runs until killed.
using System;
using System.Threading;

namespace GroupLab.Networking
{
	class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5100;
			DictionaryServer server = new DictionaryServer(port);
			server.Start();
			Console.WriteLine("Shared dictionary server listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
