/*
 * Holds a process-wide shutdown flag and a file-type test. IsPictureFile matches png, jpg, jpeg,
 * gif and bmp extensions case-insensitively, so "A.JPG" is true and a path without an extension is
 * false.
 */
namespace WhileboardMain.Helpers
{
    internal static class Helper
    {
        internal static bool IsShuttingDown { get; set; }
        public static bool IsPictureFile(string path)
        {
            string ext = System.IO.Path.GetExtension(path);
            return string.Equals(ext, ".png", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".jpg", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".jpeg", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".gif", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".bmp", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
