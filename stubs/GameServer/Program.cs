// Stand-in for the game's library server, game server and CDN: the console program that runs it.
using System;
using System.Threading;

namespace GameServerStandIn
{
    internal static class Program
    {
        /// <summary>
        /// The port is `--port N`, else the GAME_SERVER_PORT variable, else 5080; 0 picks a free one.
        /// </summary>
        private static void Main(string[] args)
        {
            int port = 5080;
            string env = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            if (!string.IsNullOrEmpty(env))
            {
                port = int.Parse(env);
            }
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
            }

            var server = new Server { Log = Console.Out };
            port = server.Start(port);
            Console.WriteLine("Game-server stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
