using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;

namespace SolvoZa.Startup
{
    /// <summary>
    /// 设备指纹
    /// </summary>
    internal static class PCFingerHelper
    {
        /// <summary>
        /// The same machine always gives the same id: 32 hex digits of the MD5 of the Windows
        /// installation id (MachineGuid), or of the machine name where that cannot be read.
        /// </summary>
        internal static string GetFinger()
        {
            string source = null;
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    source = key?.GetValue("MachineGuid") as string;
                }
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(source))
            {
                source = Environment.MachineName;
            }
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
