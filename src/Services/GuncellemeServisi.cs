using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using GarviLia.Models;

namespace GarviLia.Services
{
    /// <summary>
    /// Otomatik güncelleme.
    ///
    /// Akış: sürüm asenkron kontrol edilir → yeni sürüm varsa indirilip başlatılır.
    /// Ağ yoksa sessizce devam eder. Zorunlu bir güncelleme indirilemezse uygulama kapatılır.
    /// </summary>
    public static class GuncellemeServisi
    {
/// <summary>Uygulama kendini güncellerken geçici dosyadan başlattığında verilen argüman.</summary>
public const string YazArgumani = "--guncelle-yaz";
/// <summary>
/// Falls back to "genel" when the firm code is blank. Settings are loaded on every access.
/// </summary>
internal static string FirmaKodu =>
    !string.IsNullOrWhiteSpace(FirmaAyar.Yukle().Kod) ? FirmaAyar.Yukle().Kod! : "genel";

/// <summary>
/// The firm code is part of the file name, e.g. "GarviLia_yeni_genel.exe", so builds for different
/// firms use separate temp files.
/// </summary>
private static string YeniExeYolu =>
    Path.Combine(Path.GetTempPath(), "GarviLia_yeni_" + FirmaKodu + ".exe");

        /// <summary>Yeni sürümü kontrol eder; varsa indirir ve yeni sürümü başlatır.</summary>
        public static async Task<bool> KontrolEtAsync()
        {
            // True means the caller should stop: either a new process was started or shutdown was
            // requested. False means continue normally.
            SurumBilgi? surum;
            try
            {
                Task<SurumBilgi?> istek = ApiClient.SurumKontrolAsync();
                // The check is capped at 8 seconds. On timeout the request keeps running and its
                // result is ignored.
                if (await Task.WhenAny(istek, Task.Delay(TimeSpan.FromSeconds(8))) != istek)
                    return false;
                surum = istek.Result;
            }
            catch
            {
                return false;
            }

            // A missing or unparseable server version means no update.
            if (surum == null || !Version.TryParse(surum.guncelSurum, out Version? yeni))
                return false;

            Version mevcut = Assembly.GetExecutingAssembly().GetName().Version!;
            if (yeni <= mevcut)
                return false;

            bool hazir = await IndirAsync(surum.indirmeUrl, mevcut);
            // If the download succeeds but launching fails, control falls through to the
            // mandatory-update check.
            if (hazir && YeniExeyiBaslat())
                return true;

            // Zorunlu güncelleme indirilemediyse eski sürümle devam edilmez.
            if (surum.zorunlu)
            {
                MessageBox.Show(
                    "Uygulamanın yeni sürümü gerekli ancak indirilemedi. İnternet bağlantınızı kontrol edip tekrar deneyin.",
                    "Güncelleme Hatası", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
                // True is returned so the caller does not continue starting up after Shutdown.
                return true;
            }
            return false;
        }

        /// <summary>Yeni sürümü indirir ve geçici bir dosyaya (Temp) kaydeder; üzerine yazma çalışan exe'nin kilidine takılmasın diye geçici klasörde tutulur.</summary>
        private static async Task<bool> IndirAsync(string url, Version mevcut)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                    return false;

                string hedef = YeniExeYolu;
                // This is a separate client with no base address or domain header, so the URL must
                // be absolute. The 5-minute timeout covers large downloads.
                using (var http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
                {
                    byte[] veri = await http.GetByteArrayAsync(url);
                    // Çok küçük veya MZ başlığı yoksa (ör. HTML hata sayfası) geçersiz say.
                    if (veri.Length < 1024 || veri[0] != (byte)'M' || veri[1] != (byte)'Z')
                        return false;
                    File.WriteAllBytes(hedef, veri);
                }

                // İndirilen dosya gerçekten yeni sürüm mü? Değilse (CDN önbelleği eski dosyayı göndermiş olabilir) atla.
                // Aksi halde eski dosya yeni diye çalıştırılır → sürüm kontrolü yine yeniyi görür → döngüye girer.
                if (!Version.TryParse(FileVersionInfo.GetVersionInfo(hedef).FileVersion, out Version? yeniDosya) || yeniDosya <= mevcut)
                {
                    Sil(hedef);
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool YeniExeyiBaslat()
        {
            try
            {
                string mevcutExe = Assembly.GetEntryAssembly()!.Location;
                int pid = Process.GetCurrentProcess().Id;
                // Argument order must match YazmaAdimi: flag, quoted current EXE path, then PID.
                // The quotes keep paths with spaces intact.
                Process.Start(new ProcessStartInfo(YeniExeYolu, $"{YazArgumani} \"{mevcutExe}\" {pid}") { UseShellExecute = false });
                return true;
            }
            catch
            {
                return false;
            }
        }

/// <summary>
/// Güncelleme argümanıyla başlatıldıysa: eski sürecin kapanmasını bekler, çalışan EXE'yi hedef dosyanın üzerine kopyalar
/// ve hedefi başlatır (kopyalama başarısızsa kendini yeniden başlatır). Argüman yoksa false döner.
/// </summary>
public static bool YazmaAdimi(string[] argumanlar)
{
    // The flag is matched case-insensitively anywhere in the arguments. The target path must
    // follow it, and the PID after that is optional.
    int yazIdx = Array.FindIndex(argumanlar, a => string.Equals(a, YazArgumani, StringComparison.OrdinalIgnoreCase));
    if (yazIdx < 0 || yazIdx + 1 >= argumanlar.Length) return false;

    string hedef = argumanlar[yazIdx + 1];
    string ben = Assembly.GetEntryAssembly()!.Location;

    try
    {
        if (yazIdx + 2 < argumanlar.Length && int.TryParse(argumanlar[yazIdx + 2], out int pid))
        {
            // Waits up to 30 seconds. If the process has already exited, GetProcessById throws and
            // the wait is skipped.
            try { Process.GetProcessById(pid).WaitForExit(30000); } catch { }
        }

        bool tamam = false;
        // Up to 20 attempts, 500 ms apart (about 10 seconds), because the old EXE can stay locked
        // briefly after exit. Other exception types go to the outer catch.
        for (int i = 0; i < 20 && !tamam; i++)
        {
            try { File.Copy(ben, hedef, overwrite: true); tamam = true; }
            catch (IOException) { System.Threading.Thread.Sleep(500); }
            catch (UnauthorizedAccessException) { System.Threading.Thread.Sleep(500); }
        }

        // If copying never succeeded, the temp copy itself is started so the user still gets a
        // running application.
        string baslat = tamam ? hedef : ben;
        Process.Start(new ProcessStartInfo(baslat)
        {
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(baslat)
        });
    }
    catch
    {
        // Son çare: bulunduğumuz yerden başlat.
        try { Process.Start(new ProcessStartInfo(ben) { UseShellExecute = true }); } catch { }
    }
    // True is returned even when copying or launching failed, telling the caller this run was an
    // update step.
    return true;
}

/// <summary>Temp'te kalmış eski geçici güncelleme dosyasını siler.</summary>
public static void GeciciDosyayiTemizle()
{
    string yol = YeniExeYolu;
    string ben = Assembly.GetEntryAssembly()!.Location;
    // A running EXE cannot be deleted, so deletion is skipped when running from the temp file
    // itself.
    if (string.Equals(ben, yol, StringComparison.OrdinalIgnoreCase))
        return; // geçici dosyanın kendisinden çalışıyorsak silme
    Sil(yol);
}

private static void Sil(string yol)
{
    try { if (File.Exists(yol)) File.Delete(yol); } catch { }
}
    }
}
