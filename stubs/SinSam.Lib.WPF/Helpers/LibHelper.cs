// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
using System;
using System.Drawing.Imaging;
using System.IO;
using SinSam.Lib.WPF.Interfaces;

namespace SinSam.Lib.WPF.Helpers
{
    /// <summary>
    /// Folders, files and error logging shared by the program.
    /// </summary>
    public static class LibHelper
    {
        /// <summary>
        /// Receives what LogFatal is given; the program hands in its logger at start.
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// The program's own folder.
        /// </summary>
        public static string BaseDirectory { get; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A folder of the program's own for temporary files, under the user's temp folder; it
        /// exists once read.
        /// </summary>
        public static string CachedDirectory
        {
            get
            {
                string directory = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// A new unique name: 32 hex digits.
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static void LogFatal(Exception ex, string title = "")
        {
            Logger?.LogFatal(ex, title);
        }

        /// <summary>
        /// Deletes the folder with all it holds; a missing folder or a failure is passed over.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the file; a missing file or a failure is passed over.
        /// </summary>
        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The path under a special folder; the folder that will hold it exists afterwards.
        /// </summary>
        public static string CombineEnvironmentPath(Environment.SpecialFolder folder, string path)
        {
            string fullPath = Path.Combine(Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create), path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return fullPath;
        }

        /// <summary>
        /// Whether the path starts with a drive letter, such as C:\ or C:/.
        /// </summary>
        public static bool IsDriveLetterPath(string path)
        {
            return path != null && path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');
        }

        /// <summary>
        /// The image format that the file's first bytes show (GIF, PNG, JPEG or BMP), as the
        /// shared ImageFormat instances; null for another or an unreadable file.
        /// </summary>
        public static ImageFormat GetImageFormat(string fileName)
        {
            byte[] header = new byte[8];
            int count;
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    count = stream.Read(header, 0, header.Length);
                }
            }
            catch
            {
                return null;
            }
            if (count >= 6 && header[0] == 'G' && header[1] == 'I' && header[2] == 'F' && header[3] == '8')
            {
                return ImageFormat.Gif;
            }
            if (count >= 8 && header[0] == 0x89 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
            {
                return ImageFormat.Png;
            }
            if (count >= 3 && header[0] == 0xFF && header[1] == 0xD8 && header[2] == 0xFF)
            {
                return ImageFormat.Jpeg;
            }
            if (count >= 2 && header[0] == 'B' && header[1] == 'M')
            {
                return ImageFormat.Bmp;
            }
            return null;
        }
    }
}
