// Stand-in for BugReport.exe, the crash-report uploader that SolvoZa.Startup.exe and
// SolvoZa.RightPanel.exe start with (report id, file, user or process id, "true", fingerprint,
// log type). It uploads nothing: each call is recorded in
// <ApplicationData>\peldaro\SolvoZa\BugReport\ as <id>.args.txt (one argument a line) beside a
// copy of the reported file, <id><extension of the file>.
using System;
using System.IO;

namespace BugReport
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "peldaro", "SolvoZa", "BugReport");
            Directory.CreateDirectory(folder);
            string id = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N");
            if (args.Length > 1 && File.Exists(args[1]))
            {
                File.Copy(args[1], Path.Combine(folder, id + Path.GetExtension(args[1])));
            }
            File.WriteAllLines(Path.Combine(folder, id + ".args.txt"), args);
        }
    }
}
