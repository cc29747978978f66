// Stand-in for SolvoZa.exe, the main client (a host program) that SolvoZa.Startup.exe starts. It
// prints the arguments it got, one a line, and exits 0.
using System;

namespace SolvoZa
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("SolvoZa.exe started with " + args.Length + " argument(s)");
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine("args[" + i + "]: " + args[i]);
            }
            return 0;
        }
    }
}
