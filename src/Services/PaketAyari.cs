/*
 * Reads the firm package files embedded in this assembly as manifest resources and returns each
 * file's whole content as bytes, or null when it is absent. FirmaJson also decodes the bytes as
 * UTF-8. Nothing is cached, so every property access reads the resource again.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace GarviLia.Services
{
    /// <summary>
    /// Firma paketinin EXE'ye gömülü dosyaları (src/Paket/: firma.json, logo.png, ikon.ico).
    /// Pakette olmayan dosya null okunur.
    /// </summary>
    public static class PaketAyari
    {
        /// <summary>Firma ayarları metni (firma.json).</summary>
        public static string? FirmaJson
        {
            get
            {
                byte[]? b = Oku("firma.json");
                return b == null ? null : Encoding.UTF8.GetString(b);
            }
        }

        public static byte[]? Logo => Oku("logo.png");

        public static byte[]? Ikon => Oku("ikon.ico");

        private static byte[]? Oku(string dosya)
        {
            // The resource name is the prefix plus the file name, for example
            // "GarviLia.Paket.firma.json".
            using (Stream? s = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarviLia.Paket." + dosya))
            {
                if (s == null) return null;
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
