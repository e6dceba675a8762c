// Stand-in for the game's save server: runs SaveServer on the given port (default 8080) until Ctrl+C.
using System;
using System.Threading;

namespace SaveApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SaveApiServer [PORT]");
                return 2;
            }
            using (var server = new SaveServer())
            {
                server.Start(port);
                Console.WriteLine(server.Url);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
