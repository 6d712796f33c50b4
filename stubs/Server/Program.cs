// Starts the game server's stand-in: dotnet run --project stubs/Server -- [PORT [DATA_FILE]]
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
            var server = new GameServer(port, dataFile);
            server.Start();
            Console.WriteLine("Server stand-in on http://127.0.0.1:" + port + "/ with " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
