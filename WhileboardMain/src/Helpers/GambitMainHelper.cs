/*
 * Hands a text argument to a helper process through a temporary file. OpenProcess writes the
 * argument to a new file under the application data temp folder. It then starts the startup
 * executable with the target name and that file's path, and invokes the callback on the UI thread.
 * ReadArgument returns the text of such a file and deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SinSam.Lib.WPF.Helpers;

namespace WhileboardMain.Helpers
{
    public class GambitMainHelper : Singleton<GambitMainHelper>
    {
        private Action m_OpenedAction;

        string GetFullFileName()
        {
            // 返回一个不存在的文件名
            return LibHelper.CombineEnvironmentPath(Environment.SpecialFolder.ApplicationData, @"temp\" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// A null or empty argument writes nothing and yields an empty path. The write runs on a
        /// pool thread, but t.Wait blocks the caller until it and the existence check finish, so
        /// the returned path is ready for the child. A failure such as a missing temp folder
        /// reaches the catch through t.Wait and also yields an empty path.
        /// </summary>
        string WriteArgument(string arg)
        {
            string ret;
            try
            {
                if (string.IsNullOrEmpty(arg))
                    return "";
                ret = GetFullFileName();
                var t = Task.Run(() =>
                {
                    File.WriteAllText(ret, arg, Encoding.UTF8);
                    int count = 0;
                    // Up to 50 checks with a 20 ms sleep in finally, so at most about one second.
                    // The loop ends early once the file is seen.
                    while (count < 50)
                    {
                        ++count;
                        try
                        {
                            if (File.Exists(ret))
                                break;
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                        finally
                        {
                            Thread.Sleep(20);
                        }
                    }
                });
                t.Wait();
                return ret;
            }
            catch (Exception ex)
            {
                LibHelper.LogFatal(ex, nameof(GambitMainHelper) + "::" + nameof(WriteArgument));
                return "";
            }
        }

        /// <summary>
        /// Only paths that start with a drive letter are read. The finally block deletes the file
        /// on every path, including a rejected path or a read error, so a file can be read only
        /// once.
        /// </summary>
        internal string ReadArgument(string fileName)
        {
            try
            {
                if (LibHelper.IsDriveLetterPath(fileName) == false || File.Exists(fileName) == false)
                    return "";
                return File.ReadAllText(fileName, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LibHelper.LogFatal(ex, nameof(GambitMainHelper) + "::" + nameof(ReadArgument));
                return "";
            }
            finally
            {
                LibHelper.DeleteFile(fileName);
            }
        }

        internal void OpenProcess(string exeName, string arg, Action openedAction)
        {
            // Stored before the disposed check, and the finally block runs on every exit. The
            // callback is therefore invoked even when disposed or when starting the process fails.
            this.m_OpenedAction = openedAction;
            try
            {
                if (IsDisposed)
                    return;
                using (Process process = new Process())
                {
                    process.StartInfo.WorkingDirectory = LibHelper.BaseDirectory;
                    process.StartInfo.FileName = Path.Combine(LibHelper.BaseDirectory, "SolvoZa.Startup.exe");
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardError = false;
                    process.EnableRaisingEvents = true;
                    // An empty fileName, from an empty argument or a failed write, still goes out
                    // as a quoted empty second argument.
                    string fileName = WriteArgument(arg);
                    process.StartInfo.Arguments = "\"" + exeName + "\" \"" + fileName + "\"";
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                LibHelper.LogFatal(ex, nameof(GambitMainHelper) + "::" + nameof(OpenProcess));
            }
            finally
            {
                if (this.m_OpenedAction != null)
                    UIHelper.InvokeOnUI(m_OpenedAction);
            }
        }
    }
}
