/*
 * Runs the stand-in recordings server: RecordingsServer.exe [dataFile] [udpPort] [tcpPort].
 */
using System;
using System.IO;
using System.Threading;

namespace RecordingsServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recordings.json");
            var server = new Server(data, args.Length > 1 ? int.Parse(args[1]) : 6670, args.Length > 2 ? int.Parse(args[2]) : 6671);
            server.Start();
            Console.WriteLine($"Recordings stand-in server: UDP {server.UdpPort}, TCP {server.TcpPort}, archiver {server.ArchiverPort}, data {data}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
