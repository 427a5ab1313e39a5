// Stand-in start for the loopback servers: `Servers --data <folder> [--port <n>]` (see README).
using System;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null;
            var port = 0;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                    data = args[i + 1];
                else if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
            }
            if (data == null)
            {
                Console.Error.WriteLine("usage: Servers --data <folder> [--port <n>]");
                return 2;
            }
            using (var server = LoopbackServer.Start(data, port))
            {
                Console.WriteLine("Serving " + server.DataFolder + " on " + server.BaseUrl);
                Console.Out.Flush();
                // Runs until killed or until standard input closes.
                while (Console.In.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
