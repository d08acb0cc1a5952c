using System;
using System.ServiceModel;

namespace Callevio.Cache.Server.CmdHost
{
    class Program
    {
        static void Main(string[] args)
        {
            // No base addresses are given, so endpoints must supply their own addresses.
            ServiceHost host = new ServiceHost(typeof(CacheServer), new Uri[0]);
            host.Open();
            Console.WriteLine("callevio cache server had start!");
            // Blocks on console input so the process, and the open host, keep running.
            Console.Read();
        }
    }
}
