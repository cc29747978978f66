/*
 * Lists the files directly inside one folder whose extension matches a given string. Blank
 * arguments or a missing folder give an empty list, and an error returns whatever was collected
 * before it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SolvoZa.Startup
{
    public static class FileUtil
    {
        public static List<string> SearchFilesByExts(string dir, string ext)
        {
            List<string> ret = new List<string>();
            if (string.IsNullOrWhiteSpace(dir) || string.IsNullOrWhiteSpace(ext))
            {
                return ret;
            }

            if (!Directory.Exists(dir))
            {
                return ret;
            }
            try
            {
                string[] files = Directory.GetFiles(dir);
                foreach (string file in files)
                {
                    string currExt = Path.GetExtension(file);
                    if (string.IsNullOrWhiteSpace(currExt))
                    {
                        continue;
                    }
                    // The match is ordinal and case-sensitive and includes the dot: ".txt" matches
                    // "a.txt" but not "a.TXT", and "txt" matches nothing.
                    if (!currExt.Equals(ext))
                    {
                        continue;
                    }

                    ret.Add(file);
                }
            }
            catch (Exception ex)
            {
            }

            return ret;
        }
    }
}
