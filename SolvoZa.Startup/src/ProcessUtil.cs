/*
 * Starts an external program without a shell or window, quoting every argument so the target's
 * command-line parser receives each one as a single, unchanged argument.
 */
using System.Diagnostics;
using System.Text;

namespace SolvoZa.Startup
{
    internal static class ProcessUtil
    {
        internal static bool Run(string exePath, params object[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = exePath;
            if (args != null && args.Length > 0)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(quote(args[0].ToString()));
                for (int i = 1; i < args.Length; i++)
                {
                    builder.Append(" ").Append(quote(args[i].ToString()));
                }
                info.Arguments = builder.ToString();
            }
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            // The process handle is released at once; the call does not wait for the process to
            // exit and returns true whenever Process.Start does not throw.
            Process.Start(info)?.Dispose();
            return true;
        }

        /// <summary>
        /// Backslashes are counted and held back: before a quote they are doubled plus one escape,
        /// before the closing quote they are doubled, and elsewhere they stay as they are; for
        /// example C:\dir\ becomes "C:\dir\\" and a"b becomes "a\"b".
        /// </summary>
        private static string quote(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes).Append(c);
                backslashes = 0;
            }
            builder.Append('\\', backslashes * 2).Append("\"");
            return builder.ToString();
        }
    }
}
