/*
 * Handles three startup tasks: reading a stored user id, launching BugReport.exe once for each
 * leftover stream log file, and forwarding analytics events to a native library through P/Invoke.
 * UserId is shared state that ReadUserId sets and upload passes to every reporter launch, so "0"
 * is sent unless ReadUserId ran first and found a non-blank file. In SensorsUtil, Init must start
 * the library before UploadEvent is used. Each event is built by creating a native key, setting
 * typed properties on it, and then tracking or registering it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Configuration;

namespace SolvoZa.Startup
{
    internal static class LogUtil
    {
        /// <summary>
        /// Stays "0" until ReadUserId reads a non-blank value.
        /// </summary>
        internal static string UserId { get; set; } = "0";


        /// <summary>
        /// 上传旧的异常日志（兼容）
        /// </summary>
        /// <param name="exeName"></param>
        /// <param name="fileNames"></param>
        private static void upload(string exeName, IEnumerable<string> fileNames)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string file in fileNames)
            {
                builder.Append(file).Append("\r\n");
                try
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        while (!sr.EndOfStream)
                        {
                            builder.Append(sr.ReadLine());
                        }
                    }
                }
                catch (Exception ex)
                {
                    builder.Append(ex.Message);
                }
                finally
                {
                    builder.Append("\r\n");
                }

                // One reporter process is launched per file, with the report id, the file path,
                // UserId and "true" as arguments.
                ProcessUtil.Run(exeName, BugReporter.BugReportId, file, UserId, "true");
            }
        }

        /// <summary>
        /// SpecialFolderOption.Create makes the roaming application data folder be created if it
        /// does not exist yet.
        /// </summary>
        internal static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "peldaro", "SolvoZa");

        /// <summary>
        /// 读取userid
        /// </summary>
        /// <param name="exeName"></param>
        internal static void ReadUserId(string exeName)
        {
            try
            {
                string processName = Path.GetFileNameWithoutExtension(exeName);
                // The folder comes out as ...\peldaro\SolvoZa\peldaro\<name>, because AppDataPath
                // already contains peldaro.
                string folderPath = Path.Combine(AppDataPath, "peldaro", processName);

                if (!Directory.Exists(folderPath))
                {
                    return;
                }

                // The content is stored as read, without trimming, so a trailing line break stays
                // in UserId; a missing file throws, the exception is swallowed and UserId is
                // unchanged.
                string userid = File.ReadAllText(Path.Combine(folderPath, "loginevent.txt"));
                if (string.IsNullOrWhiteSpace(userid))
                {
                    return;
                }
                UserId = userid;
            }
            catch { }
        }


        internal static void UploadStreamLogs(string keyName)
        {
            try
            {
                // For "Foo.exe" the name becomes "foo", and only files matching foo_*.txt in that
                // name's streamlog folder are uploaded.
                string processName = Path.GetFileNameWithoutExtension(keyName).ToLower();
                string folderPath = Path.Combine(AppDataPath, "peldaroApplicationData", processName, "streamlog");

                if (!Directory.Exists(folderPath))
                {
                    return;
                }

                string currentLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string reportFileLocation = Path.Combine(currentLocation, "BugReport.exe");
                // Files are handled in enumeration order; an exception while enumerating or
                // launching stops the remaining uploads.
                upload(reportFileLocation, Directory.EnumerateFiles(folderPath, processName + "_*.txt"));
            }
            catch { }
        }

        /// <summary>
        /// Wraps a native analytics library: the extern declarations bind to its exports, and the
        /// managed helpers map .NET values onto its typed property setters.
        /// </summary>
        internal class SensorsUtil
        {
            /// <summary>
            /// Passed by value to StartSensors; as a C# struct it has sequential layout, so field
            /// order and types must match what the native side expects.
            /// </summary>
            public struct SensorsInitInfo
            {
                public string strStagingFilePath;   //采集数据缓存目录
                public string strServerUrl;         //接收数据地址
                public string strDistinctId;        //唯一 ID
                public int bLoginId;                //true-登录后的 ID,false-非登录的 ID
                public int iMaxStagingRecordSize;   //缓存文件最大容量（单位：M,取值范围：10~1024M）

                /* 需要借助运营分析平台的智能标签实现精细化运营时打开此选项
                 * 是否安装运行 App，对于 Web 类型且使用了当前浏览器方式打开，请勿开启此选项
                 * 
                 * 0-普通模式
                 * 1-安装模式
                 * 3-静默模式：只展示引导页，不打开应用首页 */
                public int bFistInstall;
            }



            //必须将dll移动到指定目录
            private const string SDK_PATH = @"wbsdk\SensorsSDK.dll";
            ////初始化
            [DllImport(SDK_PATH)]
            public static extern bool StartSensors(SensorsInitInfo info);
            //注册事件
            [DllImport(SDK_PATH)]
            public static extern void RegisterSuperProperties(int key);
            //销毁事件
            [DllImport(SDK_PATH)]
            public static extern void DestoryEvent(int key);
            //创建事件，每次调用TrackSensorsEvent时会释放
            [DllImport(SDK_PATH)]
            public static extern int CreateSensorsEvent();
            /// <summary>
            /// EntryPoint maps each PascalCase managed name to the camelCase export, and LPWStr
            /// sends the key and value as UTF-16 strings.
            /// </summary>
            [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeString")]
            public static extern void SetProtiesNodeString(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, [MarshalAs(UnmanagedType.LPWStr)] string proties);
            [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeNumber")]
            public static extern void SetProtiesNodeNumber(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, int proties);
            [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeBool")]
            public static extern void SetProtiesNodeBool(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, bool proties);
            [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeDateTime")]
            public static extern void SetProtiesNodeDateTime(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, [MarshalAs(UnmanagedType.LPWStr)] string proties);
            [DllImport(SDK_PATH)]
            public static extern void TrackSensorsEvent(int key, [MarshalAs(UnmanagedType.LPWStr)] string event_name);

            public static void Init()
            {
                // Any failure, including a missing native library, is swallowed, so the library
                // can stay unstarted without the caller knowing.
                try
                {
                    string stagingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "peldaro", "SolvoZa", "StagingFile");
                    // Only a plain file at this path is deleted; a directory with that name is
                    // left as it is.
                    if (File.Exists(stagingFilePath))
                    {
                        File.Delete(stagingFilePath);
                    }

                    StartSensors(new SensorsInitInfo()
                    {
                        strStagingFilePath = stagingFilePath,
                        strServerUrl = ConfigurationManager.AppSettings["SensorsUrl"],
                        strDistinctId = "0",
                        bLoginId = 0,
                        iMaxStagingRecordSize = 256,
                        bFistInstall = 0
                    });

                    // Registered once at start so these values go with later events; both version
                    // entries carry the same assembly version string.
                    AddSuperProperty(new Dictionary<string, object>() {
                    { "$app_version",Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                    { "$os","Windows" },
                    { "$os_version",GetOsVersion()},
                    { "platform","知播-后台-win" },
                    { "solvoza_version_number",Assembly.GetExecutingAssembly().GetName().Version.ToString()}
                    });
                }
                catch (Exception ex)
                {

                }
            }

            /// <summary>
            /// No try here, so native or marshalling errors reach the caller; properties are set in
            /// dictionary order before the event is tracked under eventName.
            /// </summary>
            public static void UploadEvent(string eventName, Dictionary<string, object> properties)
            {
                int key = CreateSensorsEvent();
                foreach (var pro in properties)
                {
                    SetProtiesNode(key, pro);
                }

                TrackSensorsEvent(key, eventName);
            }
            private static void AddSuperProperty(Dictionary<string, object> properties)
            {
                foreach (var pro in properties)
                {
                    AddSuperProperty(pro);
                }
            }
            /// <summary>
            /// Each super property uses its own short-lived key: create it, set one property,
            /// register it, then destroy it, because no track call releases it.
            /// </summary>
            private static void AddSuperProperty(KeyValuePair<string, object> property)
            {
                int key = CreateSensorsEvent();
                SetProtiesNode(key, property);
                RegisterSuperProperties(key);
                DestoryEvent(key);
            }
            /// <summary>
            /// Values of any other type, such as long, double or null, match no branch and are
            /// dropped without error.
            /// </summary>
            private static void SetProtiesNode(int key, KeyValuePair<string, object> property)
            {
                if (property.Value is string)
                {
                    SetProtiesNodeString(key, property.Key, (string)property.Value);
                    return;
                }
                if (property.Value is DateTime)
                {
                    // DateTime is sent as its culture-dependent ToString text, not in a fixed
                    // format.
                    SetProtiesNodeDateTime(key, property.Key, ((DateTime)property.Value).ToString());
                    return;
                }
                if (property.Value is int)
                {
                    SetProtiesNodeNumber(key, property.Key, (int)property.Value);
                    return;
                }
                if (property.Value is bool)
                {
                    SetProtiesNodeBool(key, property.Key, (bool)property.Value);
                    return;
                }
            }
            /// <summary>
            /// Reads the first Win32_OperatingSystem instance as "Caption Version (OSArchitecture)"
            /// and returns "" when there is none; query errors propagate to Init's catch.
            /// </summary>
            private static String GetOsVersion()
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("select * from Win32_OperatingSystem"))
                {
                    foreach (System.Management.ManagementObject mo in searcher.Get())
                    {
                        return String.Format("{0} {1} ({2})", mo["Caption"], mo["Version"], mo["OSArchitecture"]);
                    }
                }
                return "";
            }
        }
    }
}
