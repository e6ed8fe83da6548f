// Stand-in for the Photon game server's executable: listens on PHOTON_SERVER (host:port, default localhost:5055) on loopback until killed.
using System;
using System.Threading;

namespace PhotonServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            if (string.IsNullOrEmpty(address)) address = "localhost:5055";
            int port = int.Parse(address.Substring(address.LastIndexOf(':') + 1));
            var server = new Server(port);
            server.Start();
            Console.WriteLine("Photon stand-in server listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
