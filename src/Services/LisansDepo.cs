/*
 * Keeps per-user, per-firm state under an HKCU registry key chosen by GuncellemeServisi.FirmaKodu:
 * the saved account, integer flags and a stable license GUID. The password is encrypted with DPAPI
 * in CurrentUser scope, so only the same Windows user can read it back. Each method opens the key
 * through Anahtar, does one read or write, and disposes it, so no handle is shared between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace GarviLia.Services
{
    /// <summary>
    /// Kayıtlı hesap, işaretler ve lisans GUID'i. Windows kullanıcısı ve firma başına
    /// HKCU\Software\GarviLia\&lt;firma kodu&gt; altında tutulur; şifre kullanıcıya özel şifrelenir.
    /// </summary>
    public static class LisansDepo
    {
        /// <summary>
        /// CreateSubKey opens the key with write access and creates it if it is missing, so reads
        /// never get null; callers must dispose the result.
        /// </summary>
        private static RegistryKey Anahtar() =>
            Registry.CurrentUser.CreateSubKey(@"Software\GarviLia\" + GuncellemeServisi.FirmaKodu);

        /// <summary>Kayıtlı hesabı okur; kayıt yoksa boş metinler döner.</summary>
        public static (string KullaniciAdi, string Sifre) KimlikOku()
        {
            using (RegistryKey k = Anahtar())
            {
                string kadi = k.GetValue("KullaniciAdi") as string ?? string.Empty;
                // Only a binary value is decrypted; a missing value or one of another type gives
                // an empty password.
                string sifre = k.GetValue("Sifre") is byte[] sifreli
                    ? Encoding.UTF8.GetString(ProtectedData.Unprotect(sifreli, null, DataProtectionScope.CurrentUser))
                    : string.Empty;
                return (kadi, sifre);
            }
        }

        public static void KimlikKaydet(string kullaniciAdi, string sifre)
        {
            using (RegistryKey k = Anahtar())
            {
                k.SetValue("KullaniciAdi", kullaniciAdi);
                k.SetValue("Sifre", ProtectedData.Protect(Encoding.UTF8.GetBytes(sifre), null, DataProtectionScope.CurrentUser),
                    RegistryValueKind.Binary);
            }
        }

        /// <summary>İşareti okur; hiç yazılmadıysa false.</summary>
        public static bool FlagOku(string ad)
        {
            using (RegistryKey k = Anahtar())
                return k.GetValue(ad) is int deger && deger == 1;
        }

        public static void FlagYaz(string ad, bool deger)
        {
            using (RegistryKey k = Anahtar())
                k.SetValue(ad, deger ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>Bu kurulumun lisans GUID'i: ilk çağrıda üretilir, sonra hep aynısı döner.</summary>
        public static string LisansGuid()
        {
            using (RegistryKey k = Anahtar())
            {
                string? guid = k.GetValue("LisansGuid") as string;
                // A missing, empty or whitespace-only value is replaced, so later calls return the
                // newly stored GUID.
                if (string.IsNullOrWhiteSpace(guid))
                {
                    guid = Guid.NewGuid().ToString();
                    k.SetValue("LisansGuid", guid);
                }
                return guid!;
            }
        }
    }
}
