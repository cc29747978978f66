/*
 * Launches one of two bundled executables, waits for it to exit, and on a non-zero exit code
 * gathers and reports crash evidence. Main uploads leftover dump files, starts a hidden crash
 * helper, picks the target from the arguments, kills a previous instance recorded on disk, clears
 * the old SDK record, and runs the child with forwarded arguments. After a failing exit it reads
 * matching error events from the Windows Application log for the run's time window and reports
 * them and any large dumps. It then uploads logs, stops the helper and exits with code 0.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace SolvoZa.Startup
{
    internal class Program
    {
        /// <summary>
        /// Directory of the launcher assembly; child executables, the crash helper and
        /// BugReport.exe are resolved against it rather than the working directory.
        /// </summary>
        private static readonly string BaseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Index 0 is the default target; both names are also the markers ReadEventLog looks for in
        /// event XML.
        /// </summary>
        private static readonly string[] ExeNames = new string[] { "SolvoZa.exe", "SolvoZa.RightPanel.exe" };

        internal static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "peldaro", "SolvoZa");

        /// <summary>
        /// Read and rewritten by CheckStopCrashCatch as a JSON countdown holding Time and
        /// ProcessId.
        /// </summary>
        internal static readonly string CrashFileFlagPath = Path.Combine(AppDataPath, "peldaro", "crashflag.json");

        private static DateTime m_StartTime;

        private static Stopwatch m_Stopwatch;

        private static string m_ExePath;

        private static string m_MainExePath;
        private static Process CrashCatchProcess;
        /// <summary>
        /// Names the same folder as AppDataPath apart from letter case; dump files and
        /// sdkRecord.json are looked up here.
        /// </summary>
        public static string DMP_FOLDER_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\peldaro\\Solvoza";

        /// <remarks>360杀毒误杀导致上行直播伴侣提示RegistryLocalMachineProvider创建出错</remarks>
        private static void TryKillOldProcess(string exeName)
        {
            try
            {
                // Process.ProcessName carries no extension, so the name is stripped to match it:
                // SolvoZa.exe becomes SolvoZa and the PID is read from
                // AppDataPath\peldaro\SolvoZa\exitevent.txt.
                exeName = Path.GetFileNameWithoutExtension(exeName);
                var exitEventFilePath = Path.Combine(AppDataPath, "peldaro", exeName, "exitevent.txt");
                if (!File.Exists(exitEventFilePath))
                {
                    return;
                }

                var text = File.ReadAllText(exitEventFilePath, Encoding.UTF8);
                // The file must hold only a decimal PID; a non-numeric file, a PID with no running
                // process, or a refused kill each throw and are swallowed, and the launch goes
                // ahead.
                using (var process = Process.GetProcessById(int.Parse(text)))
                {
                    // Guards against a reused PID: a process that now owns the recorded ID under
                    // another name is left alone.
                    if (string.Equals(exeName, process.ProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                    }
                }
            }
            catch
            {
            }
        }

        private static void CheckAdministrator(string[] args)
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // A non-administrator instance relaunches itself through the runas verb, which can
            // show a UAC prompt, and then exits with code 0 whether or not the relaunch started,
            // so only the elevated copy carries on.
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var startInfo = new ProcessStartInfo(codeBase)
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };
                if (args != null && args.Length != 0)
                {
                    // Arguments are re-quoted with QuoteArgument so the elevated copy receives the
                    // same argument array.
                    startInfo.Arguments = string.Join(" ", args.Select(QuoteArgument));
                }

                try
                {
                    Process.Start(startInfo);
                }
                catch (Exception)
                {
                }

                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Wraps StartCrashCatch so a helper that fails to start never stops the launch; the
        /// returned status is discarded.
        /// </summary>
        private static void CheckStartCrashCatch()
        {
            try
            {
                StartCrashCatch();
            }
            catch (Exception)
            {
            }
        }

        private static Tuple<bool, int> StartCrashCatch()
        {
            var started = false;
            var pid = 0;

            // The helper sits beside the launcher in BaseDirectory, whatever the working directory,
            // and "runas" may show a UAC prompt. Returns whether the helper started and its PID, or
            // false and 0.
            var startInfo = new ProcessStartInfo(Path.Combine(BaseDirectory, "SolvozaCrashServer.exe"))
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            try
            {
                // Kept in a static field so StopCrashCatch can kill it when Main finishes.
                CrashCatchProcess = Process.Start(startInfo);
                started = true;
                pid = CrashCatchProcess.Id;
            }
            catch (Exception)
            {
            }

            return new Tuple<bool, int>(started, pid);
        }

        private static void StopCrashCatch()
        {
            try
            {
                // Kills the helper only while it is still running, then disposes the handle; a
                // null field, from a helper that never started, skips both.
                if (CrashCatchProcess != null && !CrashCatchProcess.HasExited)
                {
                    CrashCatchProcess.Kill();
                }

                CrashCatchProcess?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private static void CheckStopCrashCatch()
        {
            try
            {
                // 如果是断开维持连接，则需退出
                if (File.Exists(CrashFileFlagPath))
                {
                    // 如果倒计时时间到了，则直接关闭，否则 Time -1
                    var obj = JsonConvert.DeserializeObject<OpenCrashFlag>(File.ReadAllText(CrashFileFlagPath));
                    if (obj != null)
                    {
                        // Example: a stored Time of 3 is written back as 2 and nothing is killed;
                        // only at 1 or less is the stored process killed and the flag removed. A
                        // file that deserializes to null is simply deleted.
                        if (obj.Time > 1)
                        {
                            obj.Time--;
                            File.WriteAllText(CrashFileFlagPath, JsonConvert.SerializeObject(obj), Encoding.UTF8);
                        }
                        else
                        {
                            // If the stored PID has no running process GetProcessById throws
                            // before File.Delete, so the flag file stays and the same check
                            // repeats on the next call.
                            Process.GetProcessById(obj.ProcessId).Kill();
                            File.Delete(CrashFileFlagPath);
                        }
                    }
                    else
                    {
                        File.Delete(CrashFileFlagPath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static int UploadDmpFile()
        {
            int dumpFileNum = 0;
            var bugReporterPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BugReport.exe");
            // 200 * 4096 = 819,200 bytes, and the test is strictly greater, so a file of exactly
            // that size is skipped.
            var MAX_LEN = 200 * 4096; // 大于800K的dmp文件才上传
            List<string> dmpPathList = FileUtil.SearchFilesByExts(DMP_FOLDER_PATH, ".dmp"); // 查找目标目录下所有dmp文件
            try
            {
                if (dmpPathList != null && dmpPathList.Count > 0)
                {
                    string deviceId = PCFingerHelper.GetFinger(); // 设备指纹id
                    // Each qualifying dump is handed to BugReport.exe with the report ID, its path
                    // and the device fingerprint; the return value counts these hand-offs, and
                    // Main uses it after a crash to decide whether to also send the SDK record.
                    dmpPathList.ForEach(f =>
                    {
                        if (new FileInfo(f).Length > MAX_LEN)
                        {
                            dumpFileNum++;
                            ProcessUtil.Run(bugReporterPath, BugReporter.BugReportId,
                                f,       // dmp文件全路径
                                "null", // 进程id，不需要则传空
                                "true", // 是不是dmp文件，不需要则传空
                                deviceId, // 设备指纹id
                                "1"); // 不需要业务域名上报
                        }
                    });
                }
            }
            catch (Exception ex)
            {

                // A failure while checking or launching is itself reported with tag "0", and a
                // failure of that report is swallowed.
                try
                {
                    BugReporter.ReportBug(m_MainExePath, ex.Message, false, "0");
                }
                catch (Exception)
                {
                }
            }
            return dumpFileNum;
        }

        /// <summary>
        /// 获取CPU相关信息检测电脑配置太低问题
        /// </summary>
        /// <returns>true电脑CPU配置正常，false电脑CPU配置不够直接崩溃退出</returns>
        public static bool CheckIsCPUOk()
        {
            try
            {
                string cpuParentStr = BugReporter.GetCPUStr();
                // The speed is taken from the four characters right before GHz: "... @ 1.80GHz"
                // gives 1.8, which is <= 2 and returns false, while "3.60GHz" returns true. No
                // GHz, a failed parse, or GHz within the first four characters (Substring throws,
                // caught) all end in true.
                if (!string.IsNullOrWhiteSpace(cpuParentStr) && cpuParentStr.Contains("GHz"))
                {
                    int index = cpuParentStr.IndexOf("GHz");
                    double value = 0;
                    if(double.TryParse(cpuParentStr.Substring(index-4, 4), out value))
                    {
                        if (value <= 2)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                
            }

            return true;
        }

        /// <summary>
        /// WPF windows such as AskNoticeWin need a single-threaded apartment, which this attribute
        /// gives the main thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Dumps from earlier runs are uploaded first, and the crash helper is started before
            // the child is launched.
            UploadDmpFile();
            CheckStartCrashCatch();

            var exeName = "";
            m_MainExePath = Path.Combine(BaseDirectory, ExeNames[0]);
            // With no arguments the default executable runs with no arguments forwarded.
            if (args == null || args.Length < 1)
            {
                exeName = ExeNames[0];
            }
            else
            {
                if (args[0].StartsWith("solvoza://@-@", StringComparison.OrdinalIgnoreCase))
                {
                    exeName = ExeNames[0];
                    //直播伴侣Url协议最后多了 "/"需要特殊处理
                    if (args[0].EndsWith("/"))
                    {
                        args[0] = args[0].Remove(args[0].Length - 1, 1);
                    }
                    args = new string[] { "@-@", args[0].Substring("solvoza://@-@".Length) };
                }
                else
                {
                    // Otherwise the first argument names the executable in BaseDirectory to run.
                    exeName = args[0].Trim();
                }
            }

            m_ExePath = Path.Combine(BaseDirectory, exeName);
            Process process = null;
            try
            {
                // The old instance is killed and the previous SDK record deleted before the new
                // child starts.
                TryKillOldProcess(exeName);

                NewSDKRecord();

                process = new Process();
                process.StartInfo.WorkingDirectory = BaseDirectory;
                // Arguments are forwarded only when there are at least two, each quoted, the first
                // included; a single non-URL argument selects the target but forwards nothing.
                if (args != null && args.Length >= 2)
                {
                    //NOTE cdm窗口中执行会造成传参丢失（......）无法执行， 加上引号则解决， 未知什么原因。
                    StringBuilder arg = new StringBuilder();
                    for (int i = 0; i < args.Length; i++)
                    {
                        arg.Append(QuoteArgument(args[i])).Append(" ");
                    }
                    process.StartInfo.Arguments = arg.ToString();
                }
                process.StartInfo.FileName = m_ExePath;
                // Without the shell, FileName must be the executable's full path, which m_ExePath
                // provides; the launcher then blocks in WaitForExit for the child's whole
                // lifetime.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = false;
                process.EnableRaisingEvents = false;

                // The start time and stopwatch fix the window that GetErrorLog later searches in
                // the event log.
                m_StartTime = DateTime.Now;
                m_Stopwatch = new Stopwatch();
                m_Stopwatch.Start();
                process.Start();
                process.WaitForExit();

                // 获取任性化登录用户id
                LogUtil.ReadUserId(m_ExePath);

                // Only a non-zero exit code triggers reporting; the event-log text goes to the
                // tracking event only when CheckIsCPUOk passes but always to BugReporter, and the
                // SDK record follows when there was event-log text or at least one dump was handed
                // over.
                if (process.ExitCode != 0)
                {
                    var error = GetErrorLog();
                    //检测配置，配置较低不上报
                    if (CheckIsCPUOk())
                    {
                        UpSensorEvent(error);
                    }
                    BugReportErrorLog(error);
                    var num = UploadDmpFile();
                    if (!string.IsNullOrEmpty(error) || num > 0)
                    {
                        BugReportLogOfSdkRecord();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    var error = ex.Message;
                    // Matches the Chinese-locale wording of the file-not-found error that
                    // Process.Start raises when the target executable is missing, which brings up
                    // the quarantine notice.
                    if (error.Contains("找不到指定的文件"))
                    {
                        ShowKillBy360();
                    }
                }
            }
            finally
            {
                // Runs on every path: logs are uploaded, a child still running after an exception
                // is killed and disposed, and after a two-second pause the helper is stopped and
                // the launcher exits with code 0 whatever the child's exit code.
                try
                {
                    LogUtil.UploadStreamLogs(m_ExePath);
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                    process?.Dispose();
                }
                catch
                {
                }
                Thread.Sleep(2000);
                StopCrashCatch();
                Environment.Exit(0);
            }
        }

        private static string QuoteArgument(string value)
        {
            // Quotes one argument so the receiver rebuilds it exactly: backslashes before a quote
            // are doubled plus one to escape it, and trailing backslashes are doubled before the
            // closing quote. Example: a\"b becomes "a\\\"b", C:\dir\ becomes "C:\dir\\", and null
            // becomes "".
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (var c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2).Append('"');
            return sb.ToString();
        }

        private static string GetErrorLog()
        {
            var error = string.Empty;
            try
            {
                // The search ends 1000 ms after the measured run; any failure, such as an
                // unreadable log, yields an empty string, which makes UpSensorEvent send nothing.
                m_Stopwatch.Stop();
                error = ReadEventLog(m_StartTime, m_StartTime.AddMilliseconds(m_Stopwatch.ElapsedMilliseconds + 1000));
            }
            catch (Exception)
            {
            }
            return error;
        }

        private static void BugReportErrorLog(string error)
        {
            try
            {
                // Sent even when error is empty, unlike the tracking event.
                BugReporter.ReportBug(m_MainExePath, error, false, "1");
            }
            catch (Exception)
            {
            }
        }

        private static void BugReportLogOfSdkRecord()
        {
            // Reads the record from AppDataPath, the folder NewSDKRecord clears apart from letter
            // case; a missing file throws and nothing is sent.
            var path = Path.Combine(AppDataPath, "sdkRecord.json");
            try
            {
                var json = File.ReadAllText(path);
                BugReporter.ReportBug(m_MainExePath, json, false, "1");
            }
            catch (Exception)
            {
            }
        }

        private static void UpSensorEvent(string error)
        {
            try
            {
                // Empty or whitespace text sends nothing; otherwise the tracker is initialized and
                // the text is sent as the data property of the solvoza_softwarecrash event.
                if (string.IsNullOrWhiteSpace(error))
                {
                    return;
                }

                LogUtil.SensorsUtil.Init();
                LogUtil.SensorsUtil.UploadEvent("solvoza_softwarecrash", new Dictionary<string, object>
                {
                    {"data", error },
                });
            }
            catch (Exception)
            {
            }
        }

        private static void CheckKilledBy360(string error)
        {
            // Shows the quarantine notice when the error text contains the CryptographicException
            // type name; error must not be null.
            if (error.Contains("System.Security.Cryptography.CryptographicException"))
            {
                ShowKillBy360();
            }
        }

        private static void ShowKillBy360()
        {
            var win = new AskNoticeWin("温馨提示", "SolvoZa.exe 异常丢失，可能被 360 误杀。请在 360 杀毒隔离区恢复并选择不再查杀。", "确定");
            // ShowDialog blocks until the user closes the notice.
            win.ShowDialog();
        }

        private static void CheckCrashProgrammerKilledBy360()
        {
            var win = new AskNoticeWin("温馨提示", "崩溃日志捕获程序" + " \"zhibocrashserver.exe\" 启动异常，可能被 360 误杀。请在 360 杀毒隔离区恢复并选择不再查杀。", "确定");
            win.ShowDialog();
            // After the notice the launcher exits only when the IsExitWhenCrashServerLose app
            // setting parses to a non-zero integer; a missing key (ToString on null throws,
            // caught) or an unparsable value leaves 0 and execution continues.
            var isExitWhenCrashServerLose = 0;
            try
            {
                var value = System.Configuration.ConfigurationManager.AppSettings["IsExitWhenCrashServerLose"].ToString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int.TryParse(value, out isExitWhenCrashServerLose);
                }
            }
            catch (Exception)
            {

            }
            if(isExitWhenCrashServerLose != 0)
            {
                Environment.Exit(0);
            }
        }

        private static string ReadEventLog(DateTime startTime, DateTime endTime)
        {
            // Both bounds are widened by one second, converted to UTC and written in SystemTime
            // form: a local start of 10:00:00 with a 5000 ms run searches 09:59:59.000 to
            // 10:00:07.999 in local terms before the UTC shift.
            var searchStart = startTime.Subtract(TimeSpan.FromSeconds(1));
            searchStart = searchStart.ToUniversalTime();
            string startFlag = searchStart.ToString("s") + ".000Z";
            var searchEnd = endTime.Add(TimeSpan.FromSeconds(1));
            searchEnd = searchEnd.ToUniversalTime();
            string endFlag = searchEnd.ToString("s") + ".999Z";

            var sources = new List<string>();
            const string logName = "Application";
            // Keeps only Error-level (Level=2) events from the .NET Runtime and Application Error
            // providers inside that window.
            string query = "*[System[Provider[@Name='.NET Runtime' or @Name='Application Error'] and (Level=2) and TimeCreated[@SystemTime>='" + startFlag + "' and @SystemTime<='" + endFlag + "']]]";
            using (var reader = new EventLogReader(new EventLogQuery(logName, PathType.LogName, query)))
            {
                EventRecord eventdetail;
                while ((eventdetail = reader.ReadEvent()) != null)
                {
                    using (eventdetail)
                    {
                        var eventXml = eventdetail.ToXml();
                        // An event is kept only if its XML mentions one of the ExeNames, ignoring
                        // case; matches are concatenated with no separator, and no match yields an
                        // empty string.
                        var flag = ExeNames.FirstOrDefault(f => eventXml.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
                        if (!string.IsNullOrEmpty(flag))
                        {
                            sources.Add(eventXml);
                        }
                    }
                }
            }

            var sb = new StringBuilder();
            foreach (var item in sources)
            {
                sb.Append(item);
            }

            return sb.ToString();
        }

        //每次启动，删除旧的日志，重新记录本次启动的Sdk
        private static void NewSDKRecord()
        {
            // A failed deletion is reported with tag "0" instead of stopping the launch.
            var path = Path.Combine(DMP_FOLDER_PATH, "sdkRecord.json");
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                BugReporter.ReportBug(m_MainExePath, ex.Message, false, "0");
            }
        }
    }
}
