using System;
using System.Diagnostics;

namespace TorviTro.Example
{
    /// <summary>
    /// Plays the COM caller's part: sends the log to the console, creates a Zip and calls it
    /// through IZip, then prints the exit code that came back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3 || args.Length > 4 || (args.Length == 4 && args[3] != "overwrite")
                || (args[0] != "create" && args[0] != "extract"))
            {
                Console.WriteLine("usage: create <dir> <zip> [overwrite] | extract <zip> <dir> [overwrite]");
                return (int)ExitCode.ERROR_BAD_ARGUMENTS;
            }

            Trace.Listeners.Add(new ConsoleTraceListener());

            IZip zip = new Zip();
            bool bOverwrite = args.Length == 4;
            int n32ExitCode;
            if (args[0] == "create")
            {
                n32ExitCode = bOverwrite
                    ? zip.CreateZipFromDirectory(args[1], args[2], true)
                    : zip.CreateZipFromDirectory(args[1], args[2]);
            }
            else
            {
                n32ExitCode = bOverwrite
                    ? zip.ExtractToDirectory(args[1], args[2], true)
                    : zip.ExtractToDirectory(args[1], args[2]);
            }

            Console.WriteLine(n32ExitCode);
            return n32ExitCode;
        }
    }
}
