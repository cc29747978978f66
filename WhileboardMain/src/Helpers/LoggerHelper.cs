using System;
using System.Collections.Concurrent;
using System.Threading;
using SinSam.Lib.WPF.Helpers;
using SinSam.Lib.WPF.Interfaces;

namespace WhileboardMain.Helpers
{
    public class LoggerHelper : ILogger
    {
        private static readonly ConcurrentQueue<string[]> m_FatalQueue = new ConcurrentQueue<string[]>();
        private static Thread m_FatalThread;
        private static object m_Lock = new object();
        private static readonly LoggerHelper m_Instance = new LoggerHelper();

        private static void InitThread()
        {
            if(m_FatalThread == null)
            {
                lock (m_Lock)
                {
                    if (m_FatalThread == null)
                    {
                        m_FatalThread = new Thread(RunReadFatalMessage);
                        m_FatalThread.IsBackground = true;
                        m_FatalThread.Start();
                    }
                }
            }
        }

        // 持续读取崩溃日志
        private static void RunReadFatalMessage()
        {
            string[] log = null;
            while (true)
            {
                try
                {
                    log = null;
                    if (!m_FatalQueue.TryDequeue(out log))
                    {
                        continue;
                    }
                    BugReporter.ReportBug(log[0], log[1], false, "0");
                }
                catch (Exception)
                {
                }
                finally
                {
                    Thread.Sleep(500);
                }
            }
        }

        private LoggerHelper() { }

        internal static LoggerHelper Instance { get { return m_Instance; } }

        public void LogFatal(Exception ex, string title = "")
        {
            LogFatal(ex.ToString(), title);
        }

        public void LogFatal(string error, string title = "")
        {
#if DEBUG
            Console.WriteLine("--[LogFatal]--");
            Console.WriteLine(title);
            Console.WriteLine(error);
            Console.WriteLine("------------");
#endif
            if (m_FatalQueue.Count >= 20)
            {
                m_FatalQueue.TryDequeue(out string[] _);
            }
            m_FatalQueue.Enqueue(new string[] { error, title });
            InitThread();
        }

        public void LogInfo(string info, string title = "")
        {
#if DEBUG
            Console.WriteLine("--[LogInfo]--");
            Console.WriteLine(title);
            Console.WriteLine(info);
            Console.WriteLine("------------");
#endif
        }
    }
}
