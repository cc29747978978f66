using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace SolvoZa.Tests
{
    internal static class TestHelper
    {
        internal static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Where the BugReport.exe stand-in records its calls, for the application-data folder.
        /// </summary>
        internal static string BugReportFolder(string appData)
        {
            return Path.Combine(appData, "peldaro", "SolvoZa", "BugReport");
        }

        /// <summary>
        /// The argument lists BugReport.exe recorded, once the expected number has arrived or the
        /// time is up.
        /// </summary>
        internal static string[][] BugReportCalls(string appData, int expected, int milliseconds)
        {
            string folder = BugReportFolder(appData);
            Func<string[]> files = () => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.args.txt") : new string[0];
            WaitFor(() => files().Length >= expected, milliseconds);
            Thread.Sleep(300);
            return files().Select(File.ReadAllLines).ToArray();
        }
    }
}
