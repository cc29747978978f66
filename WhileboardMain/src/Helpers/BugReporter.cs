/*
 * Builds a plain-text crash report and hands it to an external BugReport.exe that sits next to the
 * assembly. The static constructor gathers the fixed facts once: paths, version, product name and
 * computer name. It also empties the temp log directory. Each ReportBug call refills one shared
 * StringBuilder with those facts plus live process figures, machine details from
 * EnvironmentStatisticsHelper, screen layout and the error text. It then writes the report to a
 * uniquely named file and starts the reporter with that file's path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using SinSam.Lib.WPF.Helpers;
using WhileboardMain.ViewModels;
using System.Windows.Forms;

namespace WhileboardMain.Helpers
{
    internal class BugReporter
    {

        #region 字段

        private static readonly string m_BaseDirectory;
        private static readonly string _writeDirectory;
        private static readonly string _bugReporterPath;
        /// <summary>
        /// Reused for every report and cleared at the start of each ReportBug call.
        /// </summary>
        private static readonly StringBuilder _strBuffer;
        private static readonly string _versionCode;
        private static readonly string _productName;
        private static readonly string _assemblyLocation;
        private static readonly string _computerName;
        private static readonly Process m_Process;
        /// <summary>
        /// Counts the files written since the last clear; only Interlocked calls change it.
        /// </summary>
        private static int _reportCount;

        #endregion 字段

        #region 属性

        internal static string BaseDirectory { get { return m_BaseDirectory; } }

        #endregion 属性

        #region 构造函数

        static BugReporter()
        {
            m_BaseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _strBuffer = new StringBuilder(1000);
            m_Process = Process.GetCurrentProcess();

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // Reports from earlier runs are removed at first use of the class, so the directory
            // only ever holds this process's files.
            _writeDirectory = Path.Combine(LibHelper.CachedDirectory, "Logs\\Temp");
            LibHelper.DeleteDirectory(_writeDirectory);
            _bugReporterPath = Path.Combine(BaseDirectory, "BugReport.exe");
            _versionCode = executingAssembly.GetAssemblyVersion(false);
            // Product is replaced by a fixed fallback name when the attribute's Product value is
            // null.
            _productName = (Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyProductAttribute)) as AssemblyProductAttribute).Product ?? "微赞互动直播";
            _assemblyLocation = executingAssembly.Location;
            _computerName = GetComputerName();
        }

        #endregion 构造函数

        #region 内部函数

        /// <summary>
        /// 清除异常日志
        /// </summary>
        private static void ClearBugReport()
        {
            Interlocked.Exchange(ref _reportCount, 0);
            LibHelper.DeleteDirectory(_writeDirectory);
        }

        /// <summary>
        /// 获取计算机名
        /// </summary>
        /// <returns></returns>
        private static string GetComputerName()
        {
            try
            {
                // Returns null when the variable is not set; the catch only covers exceptions
                // thrown by the lookup.
                return Environment.GetEnvironmentVariable("computername");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取屏幕信息
        /// </summary>
        /// <returns></returns>
        private static string GetAllScreenInfo()
        {
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int index = 0;
                foreach (Screen screen in Screen.AllScreens)
                {
                    index++;
                    strBuilder.Append("屏幕").Append(index).Append("：");
                    if (screen.Primary)
                    {
                        strBuilder.Append("【主屏】");
                    }
                    // WorkingArea excludes the taskbar, so a 1920x1080 primary monitor might be
                    // written as "屏幕1：【主屏】\\.\DISPLAY1    1920 x 1040".
                    strBuilder.Append(screen.DeviceName).Append("    ").Append(screen.WorkingArea.Width).Append(" x ").Append(screen.WorkingArea.Height).AppendLine();
                }
                return strBuilder.ToString();
            }
            catch
            {
                // Falls back to the same "--" placeholder that EnvironmentStatisticsHelper uses
                // for unknown values.
                return "--";
            }
        }

        #endregion 内部函数

        internal static void ReportBug(string err, string title, bool isShowWindow = false, string logType = "0")
        {
            if (string.IsNullOrEmpty(err)) return;
            try
            {
                // Interlocked.Add returns the new count. Calls 1 to 50 only add files. Call 51
                // deletes all of them and resets the count to 0, then writes its own file into the
                // directory, which is recreated below.
                if (Interlocked.Add(ref _reportCount, 1) > 50)
                {
                    ClearBugReport();
                }
                _strBuffer.Clear();
                _strBuffer.Append("产品名：").Append(_productName).Append(" 版本号：").Append(_versionCode).AppendLine();
                _strBuffer.Append("异常标题：").Append(title).AppendLine();
                _strBuffer.Append("硬件评估水平：").Append(UIHelper.Tier).AppendLine();
                _strBuffer.Append("UID：").Append(VMLocator.VMUserInfo?.UserId).AppendLine();
                _strBuffer.Append("客户端时间：").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).AppendLine();
                _strBuffer.Append("进程路径：").Append(_assemblyLocation).AppendLine();
                // Process caches its figures on first read, so without Refresh the memory and
                // thread counts would stay at the values from the first report.
                m_Process.Refresh();
                // Converts bytes to megabytes with two decimals; for example 157286400 bytes
                // prints as "150.00M".
                _strBuffer.Append("进程占用内存：").AppendFormat("{0:N}M", m_Process.WorkingSet64 / 1024.0 / 1024.0).AppendLine();
                _strBuffer.Append("进程线程数：").AppendFormat(m_Process.Threads.Count.ToString()).AppendLine();
                // TotalProcessorTime is the CPU time the process has used, split here into its
                // day, hour, minute and second parts.
                TimeSpan span = m_Process.TotalProcessorTime;
                _strBuffer.Append("进程已运行时间：").Append(string.Format("{0} 天 {1} 小时 {2} 分钟 {3} 秒", span.Days, span.Hours, span.Minutes, span.Seconds)).AppendLine();
                _strBuffer.Append("操作系统：").Append(EnvironmentStatisticsHelper.OS).AppendLine();
                _strBuffer.Append("操作系统位数：").Append(Environment.Is64BitOperatingSystem ? "64bit" : "32bit").AppendLine();
                _strBuffer.Append("主机名：").Append(_computerName).AppendLine();
                _strBuffer.Append("处理器：").Append(EnvironmentStatisticsHelper.CPU).AppendLine();
                _strBuffer.Append("总内存：").Append(EnvironmentStatisticsHelper.Memory).AppendLine();
                _strBuffer.Append("显卡：").Append(EnvironmentStatisticsHelper.GPU).AppendLine();
                _strBuffer.Append("屏幕：").Append(GetAllScreenInfo()).AppendLine();
                _strBuffer.Append("异常信息：").Append(err).AppendLine();
                if (!Directory.Exists(_writeDirectory))
                {
                    Directory.CreateDirectory(_writeDirectory);
                }
                // The extension is the only thing isShowWindow changes here: ".log" when true,
                // ".txt" otherwise.
                string path = Path.Combine(_writeDirectory, LibHelper.NewId() + (isShowWindow ? ".log" : ".txt"));
                File.WriteAllText(path, _strBuffer.ToString(), Encoding.UTF8);
                // The report file is still written when the reporter executable is absent; only
                // the launch is skipped.
                if (!File.Exists(_bugReporterPath)) return;
                string uid = VMLocator.VMUserInfo?.UserId ?? "0";
                // The user id must parse as an int; if parsing throws, the catch below ends the
                // call and the reporter is not started. Each argument is quoted by
                // ProcessUtil.Run.
                ProcessUtil.Run(_bugReporterPath, "6", path, int.Parse(uid), "true", "", logType);
            }
            catch (Exception)
            {
            }
        }
    }
}
