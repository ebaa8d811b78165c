// Stand-in for the ElreVia IDE: the start of the console host.
using System;

namespace PELTELOR.ElreVia.StandIn
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ElreVia.exe ROOTFOLDER");
                return 2;
            }
            var host = new Host(Console.In, Console.Out);
            host.Start(args[0]);
            host.Run();
            return 0;
        }
    }
}
