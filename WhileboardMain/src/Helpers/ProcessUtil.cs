/*
 * Starts an executable with no shell and no window, quoting each argument. Every argument is
 * converted with ToString, escaped by EscapeArgument and wrapped in double quotes, then the pieces
 * are joined with spaces. Run returns true whenever Process.Start does not throw; the started
 * process is not waited on.
 */
using System.Diagnostics;
using System.Text;

namespace WhileboardMain.Helpers
{
    internal static class ProcessUtil
    {
        internal static bool Run(string exePath, params object[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            if (args != null && args.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"").Append(EscapeArgument(args[0].ToString())).Append("\"");
                for (int i = 1; i < args.Length; i++)
                {
                    sb.Append(" \"").Append(EscapeArgument(args[i].ToString())).Append("\"");
                }
                startInfo.Arguments = sb.ToString();
            }
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            Process.Start(startInfo);
            return true;
        }

        /// <summary>
        /// Applies the usual Windows argument-splitting rules for quoted text. Backslashes before a
        /// quote are doubled and one more is added, so a\"b becomes a\\\"b. Trailing backslashes
        /// are doubled because the closing quote follows, so C:\dir\ becomes C:\dir\\ and still
        /// parses back to C:\dir\.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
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
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }
    }
}
