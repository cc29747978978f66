/*
 * Passes a text argument to a helper process through a shared memory view and waits for that
 * process to take it. WriteArgument puts the UTF-8 bytes at offset 0 and reports their count.
 * OpenProcess starts the startup executable with the target name and that count on its command
 * line. A background task then polls the first byte until it turns zero or about three seconds
 * pass, zeroes the written bytes and posts the callback to the UI thread. The map and view come
 * from CreateMemoryMappedFile, called once from the constructor, and m_Lock keeps reads, writes
 * and disposal from overlapping.
 */
using IPCObject;
using SinSam.Lib.WPF.Helpers;
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

namespace WhileboardMain.Helpers
{
    /// <summary>
    /// T is the concrete singleton type handed to Singleton&lt;T&gt;. Every write starts at offset
    /// 0, so only one argument can sit in the view at a time.
    /// </summary>
    public class BaseMemoryMappedFileHelper<T> : Singleton<T>
        where T : class
    {
        MemoryMappedFile m_MemoryMappedFile;
        MemoryMappedViewAccessor m_ViewAccessor;
        Action m_OpenedAction;
        /// <summary>
        /// Guards the view accessor and m_OpenedAction. InnerDispose takes it too, so a read or
        /// write either finishes before disposal or sees IsDisposed and stops.
        /// </summary>
        object m_Lock = new object();

        protected BaseMemoryMappedFileHelper()
        {
            CreateMemoryMappedFile(out m_MemoryMappedFile, out m_ViewAccessor);
        }

        /// <summary>
        /// Called from the base constructor before any derived constructor body has run. The base
        /// version hands back null for both, and m_ViewAccessor is set nowhere else.
        /// </summary>
        protected virtual void CreateMemoryMappedFile(out MemoryMappedFile mappedFile, out MemoryMappedViewAccessor viewAccessor)
        {
            mappedFile = null;
            viewAccessor = null;
        }

        /// <summary>
        /// Writes at offset 0 with no length prefix, so the reader needs byteLength: "ab" gives 2
        /// and "中" gives 3. Bytes past that length keep whatever an earlier, longer argument left.
        /// Returns false without writing once disposed.
        /// </summary>
        internal bool WriteArgument(string arg, ref int byteLength)
        {
            lock (m_Lock)
            {
                if (IsDisposed)
                    return false;
                arg = arg ?? string.Empty;
                var buffer = Encoding.UTF8.GetBytes(arg);
                byteLength = buffer.Length;
                m_ViewAccessor.WriteArray(0, buffer, 0, buffer.Length);
                m_ViewAccessor.Flush();
                return true;
            }
        }

        /// <summary>
        /// Reads byteLength bytes from offset 0 and decodes only the readCount bytes actually read,
        /// which can be fewer near the end of the view. Returns an empty string once disposed.
        /// </summary>
        internal string ReadArgument(int byteLength)
        {
            lock (m_Lock)
            {
                if (IsDisposed)
                    return string.Empty;
                byte[] buffer = new byte[byteLength];
                int readCount = m_ViewAccessor.ReadArray(0, buffer, 0, byteLength);
                return Encoding.UTF8.GetString(buffer, 0, readCount);
            }
        }

        internal void OpenProcess(string exeName, string arg, Action openedAction)
        {
            int byteLength;
            lock (m_Lock)
            {
                if (IsDisposed)
                    return;
                // Stored under the lock so InnerDispose can clear it; the task below takes its own
                // copy before polling.
                m_OpenedAction = openedAction;
            }

            using (Process process = new Process())
            {
                process.StartInfo.WorkingDirectory = LibHelper.BaseDirectory;
                process.StartInfo.FileName = Path.Combine(LibHelper.BaseDirectory, "SolvoZa.Startup.exe");
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = false;
                process.EnableRaisingEvents = true;
                byteLength = 0;
                // The argument is in shared memory before Start, so the child can read it as soon
                // as it runs. The command line carries only the quoted exe name and byte count,
                // such as "x.exe" "12".
                WriteArgument(arg, ref byteLength);
                process.StartInfo.Arguments = "\"" + exeName + "\" \"" + byteLength.ToString() + "\"";
                process.Start();
                  Task.Run(() =>
                {
                    Action openedAct;
                    lock (m_Lock)
                    {
                        openedAct = m_OpenedAction;
                    }
                    int retryCount = 0;
                    while (true)
                    {
                        try
                        {
                            // 60 tries at 50 ms cap the wait at about three seconds; after that
                            // the bytes are cleared anyway.
                            if (retryCount >= 60)
                                break;
                            // The started process clears the argument to zero bytes once it has read it.
                            var json = ReadArgument(1).Trim('\0');
                            // A zero first byte trims to an empty string and ends the wait; so
                            // does a space as the first byte.
                            if (string.IsNullOrWhiteSpace(json))
                                break;
                            retryCount++;
                            Thread.Sleep(50);
                        }
                        catch (Exception ex)
                        {
                            LibHelper.LogFatal(ex, nameof(GambitMainHelper) + "::" + nameof(OpenProcess));
                            break;
                        }
                    }
                    try
                    {
                        // Zeroes the bytes written above, using the count this task captured. The
                        // finally block posts the callback even if clearing throws.
                        Clear(byteLength);
                    }
                    finally
                    {
                        if (openedAct != null)
                            UIHelper.BeginInvokeOnUI(openedAct);
                    }
                });
            }
        }

        /// <summary>
        /// A count below 1, as from an empty argument, leaves the view untouched.
        /// </summary>
        protected void Clear(int byteLength)
        {
            if (byteLength < 1)
                return;
            lock (m_Lock)
            {
                byte[] buffer = new byte[byteLength];
                m_ViewAccessor.WriteArray(0, buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Clears the stored callback, then releases the view before the map that backs it.
        /// </summary>
        protected override void InnerDispose()
        {
            lock (m_Lock)
            {
                m_OpenedAction = null;
                m_ViewAccessor?.Dispose();
                m_MemoryMappedFile?.Dispose();
            }
        }
    }
}
