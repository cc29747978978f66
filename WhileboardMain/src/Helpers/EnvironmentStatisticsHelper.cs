/*
 * Gathers CPU, OS, memory and GPU descriptions through WMI queries so they can appear in crash
 * reports. Init starts the collection on the thread pool and returns at once; until it finishes,
 * each property still returns its "--" placeholder. The four queries run one after another, so an
 * exception in one is logged and leaves the later ones at "--". The fields are written by that
 * pool thread and read by BugReporter from whatever thread reports.
 */
using System;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using SinSam.Lib.WPF.Helpers;

namespace WhileboardMain.Helpers
{
    internal static class EnvironmentStatisticsHelper
    {
        internal const string PlatformId = "PC_SolvoZa";
        private static string m_CPU = "--";
        private static string m_GPU = "--";
        private static string m_Memory = "--";
        private static string m_OS = "--";

        /// <summary>
        /// Member names double as WMI class names, since GetSearcher inserts them with ToString.
        /// </summary>
        private enum WmiType
        {
            Win32_Processor,
            Win32_OperatingSystem,
            Win32_PhysicalMemory,
            Win32_VideoController
        };

        internal static string Memory { get { return m_Memory; } }

        internal static string GPU { get { return m_GPU; } }

        internal static string CPU { get { return m_CPU; } }

        internal static string OS { get { return m_OS; } }

        private static void InitWmiDict()
        {
            GetCPU();
            GetOS();
            GetMemory();
            GetGPU();
        }

        private static ManagementObjectSearcher GetSearcher(string columns, WmiType wmiType)
        {
            // Builds queries such as "SELECT Name FROM Win32_Processor".
            return new ManagementObjectSearcher("SELECT " + columns + " FROM " + wmiType.ToString());
        }

        private static void GetCPU()
        {
            using (var searcher = GetSearcher("Name", WmiType.Win32_Processor))
            {
                using (var coll = searcher.Get())
                {
                    foreach (var manage in coll)
                    {
                        // Only the first processor is recorded; a missing Name stores null rather
                        // than keeping "--".
                        m_CPU = manage["Name"]?.ToString();
                        break;
                    }
                }
            }
        }

        private static void GetOS()
        {
            using (var searcher = GetSearcher("Caption,Version", WmiType.Win32_OperatingSystem))
            {
                using (var coll = searcher.Get())
                {
                    foreach (var manage in coll)
                    {
                        // Combines caption and version as "Caption(Version)", for example
                        // "...(10.0.19045)".
                        m_OS = manage["Caption"]?.ToString() + "(" + manage["Version"]?.ToString() + ")";
                        break;
                    }
                }
            }
        }

        private static void GetMemory()
        {
            using (var searcher = GetSearcher("Capacity", WmiType.Win32_PhysicalMemory))
            {
                using (var coll = searcher.Get())
                {
                    try
                    {
                        long capacity = 0;
                        foreach (var manage in coll)
                        {
                            // Sums the bytes of every memory module. Two 8 GiB modules give
                            // 17179869184 bytes, which divides down to "16.00GB". A value that
                            // fails to convert leaves the whole figure at "--".
                            capacity += Convert.ToInt64(manage["Capacity"]);
                        }
                        m_Memory = (capacity / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "GB";
                    }
                    catch { }
                }
            }
        }

        private static void GetGPU()
        {
            using (var searcher = GetSearcher("Name", WmiType.Win32_VideoController))
            {
                using (var coll = searcher.Get())
                {
                    StringBuilder gpuBuilder = new StringBuilder();
                    foreach (var manage in coll)
                    {
                        // Lists every video controller, each wrapped in parentheses and followed
                        // by a space, for example "(A) (B) ".
                        gpuBuilder.Append("(").Append(manage["Name"]?.ToString()).Append(") ");
                    }
                    m_GPU = gpuBuilder.ToString();
                }
            }
        }

        internal static void Init()
        {
            Task.Run(OnRun);
        }

        private static void OnRun()
        {
            try
            {
                InitWmiDict();
            }
            catch (Exception ex)
            {
                ex.LogFatal("EnvironmentStatisticsHelper::OnRun::InitWmiDict");
                return;
            }
            finally
            {
                // Forces a garbage collection after the WMI objects are released, whether or not
                // the queries succeeded.
                GC.Collect();
            }
        }

        private static bool UploadStatisticsInfo()
        {
            return true;
        }
    }
}
