// Stand-in for the UPS web services: runs the stand-in server (Server.cs) on the port given.
using System;
using System.Threading;

namespace UpsStandIn
{
    public static class Program
    {
        /// <summary>Usage: UpsStandIn.exe PORT [DATAFILE]. Clients then run with http_proxy=http://127.0.0.1:PORT.</summary>
        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 1 ? args[1] : null) { Log = Console.Out };
            int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("UPS stand-in listening on 127.0.0.1:" + port + " (clients: http_proxy=http://127.0.0.1:" + port + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
