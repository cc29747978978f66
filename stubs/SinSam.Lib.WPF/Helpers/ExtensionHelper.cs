// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
using System;
using System.Reflection;

namespace SinSam.Lib.WPF.Helpers
{
    public static class ExtensionHelper
    {
        /// <summary>
        /// Sends the exception to LibHelper.LogFatal under the title.
        /// </summary>
        public static void LogFatal(this Exception ex, string title = "")
        {
            LibHelper.LogFatal(ex, title);
        }

        /// <summary>
        /// The assembly's version, such as 1.2.3, or 1.2.3.4 with the revision.
        /// </summary>
        public static string GetAssemblyVersion(this Assembly assembly, bool withRevision)
        {
            return assembly.GetName().Version.ToString(withRevision ? 4 : 3);
        }
    }
}
