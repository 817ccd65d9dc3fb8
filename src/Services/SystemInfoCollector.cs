using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace GarviLia.Services
{
    /// <summary>
    /// Bu makinenin bilgileri ve donanım imzası (lisans makineye bağlanır).
    /// </summary>
    public static class SystemInfoCollector
    {
        public static Dictionary<string, string> Collect()
        {
            return new Dictionary<string, string>
            {
                ["MachineName"] = Environment.MachineName,
                ["UserName"] = Environment.UserName,
                ["OSVersion"] = Environment.OSVersion.VersionString,
                ["Is64BitOperatingSystem"] = Environment.Is64BitOperatingSystem.ToString(),
                ["ProcessorCount"] = Environment.ProcessorCount.ToString(),
                ["MachineGuid"] = MakineGuid()
            };
        }

        /// <summary>Başlatmalar ve kullanıcılar arasında değişmeyen bilgilerin SHA-256 özeti (büyük harf hex).</summary>
        public static string DonanimImza()
        {
            Dictionary<string, string> b = Collect();
            string kaynak = string.Join("|", b["MachineGuid"], b["MachineName"], b["ProcessorCount"], b["Is64BitOperatingSystem"]);
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(kaynak))).Replace("-", "");
        }

        /// <summary>Windows makine GUID'i; 32 bit süreçte de 64 bit kayıt görünümünden okunur, yoksa boş.</summary>
        private static string MakineGuid()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey? k = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                return k?.GetValue("MachineGuid") as string ?? string.Empty;
        }
    }
}
