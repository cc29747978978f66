/*
 * Gathers product, machine and error details into a UTF-8 text report, then passes the report's
 * path to a BugReport.exe found beside the executing assembly. ReportBug drives the flow. It first
 * calls GetAppInfo, which prepares a per-process cache folder, reads version data from the given
 * assembly and fills the static m_ fields from WMI queries. It then adds freshly queried memory
 * and screen data to those fields. The static fields are shared state, so a value from an earlier
 * call stays in place when a later query fails, and cache setup also deletes sibling folders left
 * by processes that are no longer running.
 */
using System;
using System.Deployment.Internal;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SolvoZa.Startup
{
    /// <summary>
    /// 程序崩溃错误上报
    /// </summary>
    internal class BugReporter
    {
        // ReSharper disable once InconsistentNaming
        internal const int BugReportId = 6;

        /// <summary>
        /// Member names become WMI class names through string concatenation in getSearcher, so
        /// renaming a member changes the query it produces.
        /// </summary>
        enum WmiType { Win32_Processor, Win32_OperatingSystem, Win32_PhysicalMemory, Win32_VideoController, Win32_PerfFormattedData_PerfOS_Memory }

        private static string m_ProductName;
        private static string m_VersionCode;
        private static string m_AssemblyLocation;
        /// <summary>
        /// "--" is the placeholder shown in the report when the matching WMI query never succeeds.
        /// </summary>
        private static string m_CPU = "--";
        private static string m_GPU = "--";
        private static string m_ComputerName;
        private static string m_TotalMemory = "--";
        private static string m_OS = "--";
        /// <summary>
        /// Full path of this process's own report folder, set by createCachedDirectory and used by
        /// ReportBug to place report files.
        /// </summary>
        private static string m_CachedDirectory;

        /// <summary>
        /// Runs the processor query on every call; unlike InitWmiDict it does not catch WMI errors,
        /// so they reach the caller.
        /// </summary>
        public static string GetCPUStr()
        {
            getCPU();
            return m_CPU;
        }

        internal static void GetAppInfo(string assemblyLocation)
        {
            // The cache folder is prepared first, so m_CachedDirectory is set even if the version
            // lookup below throws.
            createCachedDirectory();
            m_AssemblyLocation = assemblyLocation;
            m_ComputerName = getComputerName();
            // The file description becomes the product name and the product version becomes the
            // version code; both can be null if the file has no version resource.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(m_AssemblyLocation);
            m_ProductName = versionInfo.FileDescription;
            m_VersionCode = versionInfo.ProductVersion;

            InitWmiDict();
        }

        private static void InitWmiDict()
        {
            // One try covers all four queries, so a failure in one skips the ones after it and
            // leaves their fields at previous or placeholder values.
            try
            {
                getCPU();
                getOS();
                getTotalMemory();
                getGPU();
            }
            catch { }
        }

        private static void createCachedDirectory()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string processName = currentProcess.ProcessName;
            char[] chars = processName.ToCharArray();//执行文件名中的非法字符替换为下划线
            char[] inValidChars = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (inValidChars.Contains(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            // For a process named "a:b" with id 1234 the per-name folder ends in a_b, and the next
            // line appends 1234 as this process's own folder.
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "peldaro", "SolvoZa", "vzantemp", new string(chars));
            m_CachedDirectory = Path.Combine(directory, currentProcess.Id.ToString());
            Directory.CreateDirectory(m_CachedDirectory);
            currentProcess.Dispose();
            if (!Directory.Exists(directory))
            {
                return;
            }

            // Only subfolders with integer names are treated as process ids; any other folder is
            // left untouched.
            string[] subDirs = Directory.GetDirectories(directory);
            foreach (var eachSubDir in subDirs)
            {
                string dirName = Path.GetFileName(eachSubDir);
                int pid;
                if (int.TryParse(dirName, out pid))
                {
                    Process process;
                    try
                    {
                        // GetProcessById throws when no process has that id, and that case is
                        // turned into null here.
                        process = Process.GetProcessById(pid);
                    }
                    catch
                    {
                        process = null;
                    }

                    // A folder is deleted when its process has exited or when its id now belongs
                    // to a process with another name, compared ignoring case; the current
                    // process's folder survives because both its id and its name match.
                    if (process == null || !string.Equals(processName, process.ProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        deleteDirectory(Path.Combine(directory, dirName));
                    }
                }
            }

            // Recreates this process's folder in case the cleanup above removed it.
            if (!Directory.Exists(m_CachedDirectory))
            {
                Directory.CreateDirectory(m_CachedDirectory);
            }
        }

        private static void deleteDirectory(string path)
        {
            // Deletion is recursive and best effort; a locked or already removed folder is skipped
            // without error.
            try
            {
                Directory.Delete(path, true);
            }
            catch { }
        }

        /// <summary>
        /// 获取主机名
        /// </summary>
        private static string getComputerName()
        {
            try
            {
                // Environment variable lookup is case-insensitive on Windows; an unset variable
                // yields null, not the empty string from the catch.
                return Environment.GetEnvironmentVariable("computername");
            }
            catch
            {
                return "";
            }
        }

        private static ManagementObjectSearcher getSearcher(string columns, WmiType wmiType)
        {
            // For example, ("Name", Win32_Processor) gives "SELECT Name FROM Win32_Processor".
            return new ManagementObjectSearcher("SELECT " + columns + " FROM " + wmiType);
        }

        /// <summary>
        /// 获取CPU信息
        /// </summary>
        private static void getCPU()
        {
            using (var searcher = getSearcher("Name", WmiType.Win32_Processor))
            {
                using (var moc = searcher.Get())
                {
                    // Only the first processor instance is read, so a machine with several sockets
                    // reports one name; a null Name stores null.
                    foreach (var mo in moc)
                    {
                        m_CPU = mo["Name"]?.ToString();
                        return;
                    }
                }

            }
        }

        private static void getOS()
        {
            using (var searcher = getSearcher("Caption,Version", WmiType.Win32_OperatingSystem))
            {
                using (var moc = searcher.Get())
                {
                    foreach (var mo in moc)
                    {
                        // Produces "Caption(Version)" from the first operating system instance.
                        m_OS = mo["Caption"]?.ToString() + "(" + mo["Version"]?.ToString() + ")";
                        return;
                    }
                }

            }
        }

        private static void getTotalMemory()
        {
            using (var searcher = getSearcher("Capacity", WmiType.Win32_PhysicalMemory))
            {
                using (var moc = searcher.Get())
                {
                    // Summing and formatting sit in their own try, so a bad Capacity value keeps
                    // the previous m_TotalMemory instead of aborting the later queries.
                    try
                    {
                        long totalMemoryBytes = 0;
                        foreach (var mo in moc)
                        {
                            // Capacity is in bytes; every module is summed.
                            totalMemoryBytes += Convert.ToInt64(mo["Capacity"]);
                        }
                        // Two 8 GiB modules give 17179869184 bytes, which becomes 16.00GB after
                        // dividing by 1024 three times.
                        m_TotalMemory = (totalMemoryBytes / 1024d / 1024d / 1024d).ToString("F2") + "GB";
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Queried at report time rather than cached, because free memory changes; any failure
        /// returns "--".
        /// </summary>
        private static string getAvailableMemory()
        {
            try
            {
                using (var searcher = getSearcher("AvailableMBytes", WmiType.Win32_PerfFormattedData_PerfOS_Memory))
                {
                    using (var moc = searcher.Get())
                    {
                        long availableMemoryMBytes = 0;
                        foreach (var mo in moc)
                        {
                            availableMemoryMBytes += Convert.ToInt64(mo["AvailableMBytes"]);
                        }
                        // AvailableMBytes is in megabytes, so 6144 becomes 6.000GB.
                        var availableMemoryGb = availableMemoryMBytes / 1024d;
                        return availableMemoryGb.ToString("F3") + "GB";
                    }
                }
            }
            catch
            {
                return "--";
            }
        }

        /// <summary>
        /// 获取显卡信息
        /// </summary>
        private static void getGPU()
        {
            using (var searcher = getSearcher("Name", WmiType.Win32_VideoController))
            {
                using (var moc = searcher.Get())
                {
                    StringBuilder gpuBuilder = new StringBuilder();
                    foreach (var mo in moc)
                    {
                        // Each adapter is wrapped as "(Name) ", so two adapters give "(A) (B) ";
                        // with no adapters, m_GPU becomes empty instead of "--".
                        gpuBuilder.Append("(").Append(mo["Name"]?.ToString()).Append(") ");
                    }
                    m_GPU = gpuBuilder.ToString();
                }
            }
        }

        private static string getAllScreenInfo()
        {
            try
            {
                StringBuilder screenInfoBuilder = new StringBuilder();
                int i = 0;
                // Screens are numbered from 1 in enumeration order; WorkingArea excludes taskbars,
                // so a size can be smaller than the screen's resolution.
                foreach (var eachScreen in Screen.AllScreens)
                {
                    i++;
                    screenInfoBuilder.Append("屏幕").Append(i).Append("：");
                    if (eachScreen.Primary)
                    {
                        screenInfoBuilder.Append("【主屏】");
                    }
                    screenInfoBuilder.Append(eachScreen.DeviceName).Append("    ").Append(eachScreen.WorkingArea.Width).Append(" x ").Append(eachScreen.WorkingArea.Height).AppendLine();
                }
                return screenInfoBuilder.ToString();
            }
            catch
            {
                return "--";
            }
        }

        /// <summary>
        /// 上报错误
        /// </summary>
        internal static void ReportBug(string assemblyLocation, string err, bool isShowWindow = false, string logType = "1")
        {
            // A null or empty error produces no report and no file.
            if (string.IsNullOrEmpty(err))
            {
                return;
            }

            try
            {
                // The reporter is looked up beside the executing assembly, not beside
                // assemblyLocation; if it is missing, nothing is collected or written.
                string reportFileLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BugReport.exe");
                if (!File.Exists(reportFileLocation))
                {
                    return;
                }
                // Called on every report, so the cache cleanup and WMI queries run again each
                // time.
                GetAppInfo(assemblyLocation);

                Process currentProcess = Process.GetCurrentProcess();
                StringBuilder builder = new StringBuilder();
                builder.Append("产品名：").Append(m_ProductName).Append(" 版本号：").Append(m_VersionCode).AppendLine();
                builder.Append("异常标题：").Append("SolvoZa.Startup").AppendLine();
                builder.Append("客户端时间：").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).AppendLine();
                builder.Append("进程路径：").Append(m_AssemblyLocation).AppendLine();
                // TotalProcessorTime is the CPU time used by the process, split here into days,
                // hours, minutes and seconds.
                TimeSpan totalTimeSpan = currentProcess.TotalProcessorTime;
                builder.Append("进程已运行时间：").Append($"{totalTimeSpan.Days} 天 {totalTimeSpan.Hours} 小时 {totalTimeSpan.Minutes} 分钟 {totalTimeSpan.Seconds} 秒").AppendLine();
                builder.Append("操作系统：").Append(m_OS).AppendLine();
                builder.Append("操作系统位数：").Append(Environment.Is64BitOperatingSystem ? "64bit" : "32bit").AppendLine();

                builder.Append("主机名：").Append(m_ComputerName).AppendLine();
                builder.Append("处理器：").Append(m_CPU).AppendLine();
                // Shows free memory queried now over the cached total, for example "6.000GB /
                // 16.00GB".
                builder.Append("内存：").Append(getAvailableMemory()).Append(" / ").Append(m_TotalMemory).AppendLine();
                builder.Append("显卡：").Append(m_GPU).AppendLine();
                builder.Append("屏幕：").Append(getAllScreenInfo()).AppendLine();
                builder.Append("异常信息：").Append(err).AppendLine();

                // The file name is a GUID of 32 hex digits; isShowWindow only switches the
                // extension between .log and .txt.
                string targetFileName = Path.Combine(m_CachedDirectory, Guid.NewGuid().ToString("N") + (isShowWindow ? ".log" : ".txt"));
                File.WriteAllText(targetFileName, builder.ToString(), Encoding.UTF8);
                string finger = PCFingerHelper.GetFinger();
                // Arguments go in this order: report id, report file path, 0, "true", the
                // PCFingerHelper.GetFinger result and logType, each quoted by ProcessUtil.Run.
                ProcessUtil.Run(reportFileLocation, BugReportId, targetFileName, 0, "true", finger, logType);
                currentProcess.Dispose();
            }
            catch { }
        }
    }
}
