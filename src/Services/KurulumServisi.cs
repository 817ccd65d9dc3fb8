using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GarviLia.Services
{
    /// <summary>
    /// Kurulum adımı: indirilen firma paketi kendini %LocalAppData%\GarviLia\&lt;firma kodu&gt; klasörüne kopyalar
    /// ve kopyayı başlatır.
    /// </summary>
    public static class KurulumServisi
    {
        /// <summary>Kurulum yapılıp kurulu kopya başlatıldıysa true; kurulu kopyadan çalışıyorsa veya kopyalanamadıysa false.</summary>
        public static bool Calistir(string[] argumanlar)
        {
            string klasor = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GarviLia", GuncellemeServisi.FirmaKodu);
            string ben = Assembly.GetEntryAssembly()!.Location;
            string hedef = Path.Combine(klasor, Path.GetFileName(ben));
            if (string.Equals(Path.GetFullPath(ben), Path.GetFullPath(hedef), StringComparison.OrdinalIgnoreCase))
                return false;

            try
            {
                Directory.CreateDirectory(klasor);
                File.Copy(ben, hedef, overwrite: true);
                Process.Start(new ProcessStartInfo(hedef, string.Join(" ", argumanlar.Select(a => "\"" + a + "\"")))
                {
                    UseShellExecute = false,
                    WorkingDirectory = klasor
                });
                return true;
            }
            catch
            {
                // Kurulu kopya çalışıyor ve dosyası kilitliyse bulunduğu yerden devam edilir.
                return false;
            }
        }
    }
}
