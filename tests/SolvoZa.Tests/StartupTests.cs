/*
 * Runs the launcher executable as a child process and checks two things: what the client it starts
 * prints, and the calls the bug-report program records. xUnit builds a new instance for each test,
 * so each run gets its own application-data folder, which Dispose deletes. The tests cover
 * forwarding arguments from a protocol URL, starting the crash catcher from the install folder,
 * sending dumps over a size limit, and sending stream logs along with the logged-in user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SolvoZa.Tests
{
    /// <summary>
    /// Runs SolvoZa.Startup.exe as a process beside the stand-ins SolvoZa.exe and BugReport.exe,
    /// each run with an application-data folder of its own.
    /// </summary>
    public class StartupTests : IDisposable
    {
        private readonly string m_AppData = Path.Combine(Path.GetTempPath(), "SolvoZaTests", Guid.NewGuid().ToString("N"));

        private string SolvoZaData => Path.Combine(m_AppData, "peldaro", "SolvoZa");

        /// <summary>
        /// The crash-catcher test changes this before calling RunStartup.
        /// </summary>
        private string m_InstallFolder = AppDomain.CurrentDomain.BaseDirectory;

        public void Dispose()
        {
            // Errors while deleting are ignored, so cleanup never fails a test.
            try { Directory.Delete(m_AppData, true); } catch { }
        }

        private string RunStartup(params string[] args)
        {
            // Each argument is wrapped in quotes, so "a b" arrives as one argument.
            var info = new ProcessStartInfo(Path.Combine(m_InstallFolder, "SolvoZa.Startup.exe"))
            {
                Arguments = string.Join(" ", args.Select(a => "\"" + a + "\"")),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                // Started from another folder, as the URL protocol starts it.
                WorkingDirectory = Path.GetTempPath(),
            };
            info.EnvironmentVariables["APPDATA"] = m_AppData;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = m_AppData;
            // MONO_IOMAP=all makes Mono ignore case and accept backslashes in paths, as Windows
            // does.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // The output is read to the end before waiting, so a full output pipe cannot block
                // the child.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        /// <summary>
        /// The expected output shows the URL form reduced to two arguments, "@-@" and
        /// "id=7&amp;x=1", without the scheme or the trailing slash. Plain arguments pass through
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(new[] { "solvoza://@-@id=7&x=1/" }, new[] { "@-@", "id=7&x=1" })]
        [InlineData(new[] { "SolvoZa.exe", "a b" }, new[] { "SolvoZa.exe", "a b" })]
        public void StartsClientWithForwardedArguments(string[] args, string[] forwarded)
        {
            string output = RunStartup(args);

            var expected = new[] { "SolvoZa.exe started with " + forwarded.Length + " argument(s)" }
                .Concat(forwarded.Select((a, i) => "args[" + i + "]: " + a));
            // Splitting on both line-break characters and dropping empty entries makes \n and \r\n
            // output compare the same.
            Assert.Equal(expected, output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void CrashCatcherStartsFromTheInstallFolder()
        {
            // BugReport.exe stands in for the crash catcher here, so its start is recorded.
            m_InstallFolder = Path.Combine(m_AppData, "install");
            // The whole build output is copied so the launcher runs from a folder other than the
            // test directory. A copy of BugReport.exe under the crash server's name records its
            // start in the usual folder.
            Directory.CreateDirectory(m_InstallFolder);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(m_InstallFolder, Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(m_InstallFolder, "BugReport.exe"), Path.Combine(m_InstallFolder, "SolvozaCrashServer.exe"));

            Assert.Contains("SolvoZa.exe started", RunStartup());

            // Exactly one recorded start, with no arguments.
            Assert.Equal(new[] { new string[0] }, TestHelper.BugReportCalls(m_AppData, 1, 10000));
        }

        [Fact]
        public void DumpsOver800KBGoToBugReport()
        {
            // The launcher's dump folder is spelt "Solvoza"; Windows paths ignore the case.
            string dumps = Path.Combine(m_AppData, "peldaro", "Solvoza");
            Directory.CreateDirectory(dumps);
            // 200 × 4096 is 819,200 bytes; big.dmp is one byte over and is sent, while limit.dmp,
            // at exactly 819,200 bytes, is not.
            File.WriteAllBytes(Path.Combine(dumps, "big.dmp"), new byte[200 * 4096 + 1]);
            File.WriteAllBytes(Path.Combine(dumps, "limit.dmp"), new byte[200 * 4096]);

            Assert.Contains("SolvoZa.exe started", RunStartup());

            string[] call = Assert.Single(TestHelper.BugReportCalls(m_AppData, 1, 10000));
            Assert.Equal(6, call.Length);
            Assert.Equal("6", call[0]);
            Assert.Equal("big.dmp", Path.GetFileName(call[1]));
            Assert.Equal(new[] { "null", "true" }, call.Skip(2).Take(2));
            // The fifth argument must be 32 uppercase hexadecimal characters.
            Assert.Matches("^[0-9A-F]{32}$", call[4]);
            Assert.Equal("1", call[5]);
        }

        [Fact]
        public void StreamLogsGoToBugReportWithLoggedInUser()
        {
            // Only the log whose name starts with "solvoza" may be sent, so a single call naming
            // solvoza_1.txt proves other_1.txt was skipped.
            string logs = Path.Combine(SolvoZaData, "peldaroApplicationData", "solvoza", "streamlog");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "solvoza_1.txt"), "stream");
            File.WriteAllText(Path.Combine(logs, "other_1.txt"), "other");
            Directory.CreateDirectory(Path.Combine(SolvoZaData, "peldaro", "SolvoZa"));
            // The content of this login file, "12345", must appear as the third argument.
            File.WriteAllText(Path.Combine(SolvoZaData, "peldaro", "SolvoZa", "loginevent.txt"), "12345");

            RunStartup();

            string[] call = Assert.Single(TestHelper.BugReportCalls(m_AppData, 1, 10000));
            Assert.Equal(new[] { "6", Path.Combine(logs, "solvoza_1.txt"), "12345", "true" }, call);
        }
    }
}
