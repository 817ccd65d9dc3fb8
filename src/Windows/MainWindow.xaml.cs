/*
 * Runs the login window: it themes itself from locally loaded company settings, then
 * asynchronously replaces the title, colours and logo with the server's tenant configuration once
 * that arrives. On load it prefills saved credentials, lists installed browsers and, depending on
 * the persisted flags GirisBasarili and TalepGonderildi, either hides the request panel or checks
 * the status of a pending licence request. A successful login stores the credentials, updates
 * those flags, opens the chosen browser at an auto-login URL built from the company domain and a
 * one-time code, and shuts the application down. A 401 either reports a pending request or opens
 * the licence request dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GarviLia.Models;
using GarviLia.Services;

namespace GarviLia.Windows
{
    public partial class MainWindow : Window
    {
        private readonly FirmaAyar _firma;
        /// <summary>
        /// Null until LoginBilgileriYukleAsync receives a config; every reader falls back to _firma
        /// when it or its fields are null.
        /// </summary>
        private TenantConfigOzet? _tenantConfig;
        /// <summary>
        /// Current theme colour strings, starting from the company settings; non-blank tenant
        /// values overwrite them before RenkleriUygula is run again.
        /// </summary>
        private string _anaRenk;
        private string _ikincilRenk;

        public MainWindow()
        {
            InitializeComponent();
            _firma = FirmaAyar.Yukle();
            _anaRenk = _firma.EfektifAnaRenk;
            _ikincilRenk = _firma.EfektifIkincilRenk;
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object? sender, RoutedEventArgs e)
        {
            Title = _firma.Ad + " - Giriş";
            RenkleriUygula();
            FirmaAdTextBlock.Text = _firma.Ad ?? "MiteNor";
            // Started without awaiting so the window appears at once; the result comes back on the
            // UI thread and may overwrite the title and colours set just above.
            _ = LoginBilgileriYukleAsync();

            // Sürüm satırı
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // ver! assumes the executing assembly carries a version; only major, minor and build
            // are shown.
            TxtVersiyon.Text = $"MiteNor · Nova Bilişim · DaltaLio · DalteTra   v{ver!.Major}.{ver.Minor}.{ver.Build}";

            // Otomatik login: kayıtlı hesap
            var (kadi, sifre) = LisansDepo.KimlikOku();
            // Credentials saved by an earlier successful login are only prefilled, not submitted;
            // the user still presses the login button.
            if (!string.IsNullOrEmpty(kadi))
            {
                TxtKullaniciAdi.Text = kadi;
                PbSifre.Password = sifre;
            }

            // Tarayıcıları doldur
            var tarayicilar = BrowserDetection.GetBrowsers();
            CmbTarayici.ItemsSource = tarayicilar.Select(b => b.Name).ToList();
            if (tarayicilar.Count > 0)
            {
                // Prefers the first browser whose name contains Chrome, ignoring case, else the
                // first entry; with an empty list nothing is selected, which BtnGiris_Click later
                // reports as no browser found.
                var idx = tarayicilar.FindIndex(b => b.Name.IndexOf("Chrome", StringComparison.OrdinalIgnoreCase) >= 0);
                CmbTarayici.SelectedIndex = idx >= 0 ? idx : 0;
            }

            // Daha önce giriş başarılı olduysa talep panelini gizle
            if (LisansDepo.FlagOku("GirisBasarili"))
            {
                TalepPanel.Visibility = Visibility.Collapsed;
            }
            else if (LisansDepo.FlagOku("TalepGonderildi"))
            {
                // Runs only when a request was sent and no login has ever succeeded; kadi may be
                // blank, in which case the check returns at once.
                _ = TalepDurumKontrolAsync(kadi);
            }
        }

        /// <summary>
        /// Asks the server for the state of this user's licence request. Approval or rejection
        /// clears TalepGonderildi so a new request is allowed again, rejection also shows the
        /// reason if one was given, and a waiting state names who to contact. Any other status,
        /// including null, does nothing.
        /// </summary>
        private async Task TalepDurumKontrolAsync(string kullaniciAdi)
        {
            if (string.IsNullOrWhiteSpace(kullaniciAdi)) return;
            var (durum, red) = await ApiClient.TalepDurumAsync(kullaniciAdi);
            switch (durum)
            {
                case "ONAYLANDI":
                    LisansDepo.FlagYaz("TalepGonderildi", false);
                    break;
                case "REDDEDILDI":
                    LisansDepo.FlagYaz("TalepGonderildi", false);
                    var redMesaj = "Lisans talebiniz reddedilmiş."
                        + (!string.IsNullOrWhiteSpace(red) ? "\n\nNeden: " + red : "");
                    MessageBox.Show(redMesaj + "\n\nYeni talep için 'Lisans Talep Et' bağlantısını kullanabilirsiniz.",
                        "Talep Reddedildi", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case "BEKLIYOR":
                    // The contact name prefers the tenant display name, then the local company
                    // name, then a fixed phrase.
                    var adBeklemede = _tenantConfig?.GosterilecekAd ?? _firma?.Ad ?? "yetkili firma";
                    MessageBox.Show(
                        "Lisans talebiniz onay beklemesinde görünüyor.\n" +
                        "Yetkili onayladıktan sonra giriş yapabilirsiniz.\n\n" +
                        $"Lütfen {adBeklemede} ile görüşün.",
                        "Onay Bekleniyor", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
        }

        /// <summary>
        /// Derives every theme brush from the two colour strings, each falling back to a fixed
        /// colour when blank or unparsable; it is safe to call again whenever the strings change.
        /// </summary>
        private void RenkleriUygula()
        {
            var anaBg = RenkAyristir(_anaRenk, Color.FromRgb(0x2B, 0x2D, 0x42));
            var ikinci = RenkAyristir(_ikincilRenk, Color.FromRgb(0xE6, 0x39, 0x58));

            KokBorder.Background = new SolidColorBrush(anaBg);

            // If the secondary colour is too close to the background (summed RGB distance under
            // 60), the button uses a lightened or darkened background tone instead. With the
            // fallbacks (43,45,66) and (230,57,88) the distance is 187+12+22 = 221, so the
            // secondary colour is used.
            var btnColor = RenkFarki(anaBg, ikinci) < 60 ? KontrastTon(anaBg) : ikinci;
            BtnGiris.Background = new SolidColorBrush(btnColor);
            // Button text is white when the button's luminance is below 0.6, otherwise dark.
            BtnGiris.Foreground = new SolidColorBrush(Parlaklik(btnColor) < 0.6
                ? Color.FromRgb(0xFF, 0xFF, 0xFF)
                : Color.FromRgb(0x1F, 0x29, 0x37));

            FirmaAdTextBlock.Foreground = new SolidColorBrush(anaBg);

            // With the fallback background the luminance is (0.299*43 + 0.587*45 + 0.114*66)/255 ≈
            // 0.18, so it counts as dark and the labels turn white.
            bool zeminKoyu = Parlaklik(anaBg) < 0.55;
            var metinColor = zeminKoyu ? Color.FromRgb(0xFF, 0xFF, 0xFF) : Color.FromRgb(0x1F, 0x29, 0x37);
            // On a dark background secondary labels use white at alpha 0xCC, about 80% opacity.
            var labelColor = zeminKoyu ? Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF) : Color.FromRgb(0x6B, 0x72, 0x80);

            var m = new SolidColorBrush(metinColor);
            var l = new SolidColorBrush(labelColor);
            LblKullaniciAdi.Foreground = m;
            LblSifre.Foreground = m;
            LblTarayici.Foreground = m;
            TxtYardim.Foreground = m;

            LblTalepAciklama.Foreground = l;
            TxtVersiyon.Foreground = l;
            // The request link takes the button colour so both accents match.
            TxtTalepLink.Foreground = new SolidColorBrush(btnColor);
        }

        // -------- Logo + Tenant Config yüklemesi --------
        private async Task LoginBilgileriYukleAsync()
        {
            // Any exception from the network or from image decoding is swallowed, leaving whatever
            // title, colours and logo were already applied.
            try
            {
                var t = await ApiClient.TenantConfigAsync();
                // A null config keeps the local settings and also skips the logo, so the company
                // name text stays visible.
                if (t == null) return;
                _tenantConfig = t;

                if (!string.IsNullOrWhiteSpace(t.GosterilecekAd))
                {
                    Title = t.GosterilecekAd + " - Giriş";
                    FirmaAdTextBlock.Text = t.GosterilecekAd;
                }

                bool renkDegisti = false;
                if (!string.IsNullOrWhiteSpace(t.AnaRenk)) { _anaRenk = t.AnaRenk!; renkDegisti = true; }
                if (!string.IsNullOrWhiteSpace(t.IkincilRenk)) { _ikincilRenk = t.IkincilRenk!; renkDegisti = true; }
                // Colours are reapplied only when at least one was supplied; a single colour
                // overrides only its own slot.
                if (renkDegisti) RenkleriUygula();

                // Logo: tenant config'te URL varsa oradan, yoksa gömülü logo, o da yoksa firma adı metni
                var tenantLogoBytes = await ApiClient.GorselIndirAsync(t.LogoUrl);
                // The downloaded tenant image wins, then the embedded logo; only when both give
                // null does the name text remain.
                var bitmap = GorselYardimci.BytelardanBitmap(tenantLogoBytes) ?? GorselYardimci.GomuluLogo();
                if (bitmap != null)
                {
                    LogoImage.Source = bitmap;
                    LogoImage.Visibility = Visibility.Visible;
                    FirmaAdTextBlock.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                // Sessizce geç
            }
        }

        /// <summary>
        /// Validates the input, disables the button during the server call and handles three
        /// outcomes: success launches the browser and exits, 401 leads to the licence request path,
        /// and anything else shows an error. The finally block restores the button on every path,
        /// including the early returns.
        /// </summary>
        private async void BtnGiris_Click(object sender, RoutedEventArgs e)
        {
            string kullaniciAdi = TxtKullaniciAdi.Text.Trim();
            string sifre = PbSifre.Password;

            if (string.IsNullOrWhiteSpace(kullaniciAdi) || string.IsNullOrWhiteSpace(sifre))
            {
                MessageBox.Show("Kullanıcı adı ve şifre boş bırakılamaz.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            BtnGiris.IsEnabled = false;
            BtnGiris.Content = "Giriş yapılıyor...";

            try
            {
                string donanim = SystemInfoCollector.DonanimImza();
                string guid = LisansDepo.LisansGuid();
                var (ok, status, login, hata) = await ApiClient.LisansLoginAsync(kullaniciAdi, sifre, guid, donanim);

                if (ok && login != null)
                {
                    // 1. Kimlik kaydet
                    LisansDepo.KimlikKaydet(kullaniciAdi, sifre);

                    // 2. İşaretler
                    LisansDepo.FlagYaz("GirisBasarili", true);
                    // With TalepGonderildi cleared, a later 401 on this machine opens the request
                    // form instead of the waiting message.
                    LisansDepo.FlagYaz("TalepGonderildi", false);

                    // 3. Tarayıcı
                    var browsers = BrowserDetection.GetBrowsers();
                    Browser? selected = null;
                    // The index is matched against a freshly fetched list, so it points at the
                    // same browser only if GetBrowsers returns the same order as when the combo
                    // box was filled.
                    if (CmbTarayici.SelectedIndex >= 0 && CmbTarayici.SelectedIndex < browsers.Count)
                    {
                        selected = browsers[CmbTarayici.SelectedIndex];
                    }
                    if (selected == null || string.IsNullOrWhiteSpace(selected.Path))
                    {
                        MessageBox.Show(
                            "Bilgisayarınızda tarayıcı bulunamadı. Lütfen Chrome/Edge/Firefox kurun.",
                            "Tarayıcı Bulunamadı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Returning here leaves the credentials and flags already saved, so the
                        // next start prefills them.
                        return;
                    }

                    // 4. Oto-giriş URL
                    string oto = $"https://{_firma.Domain}/oto-giris?kod={Uri.EscapeDataString(login.otoGirisKodu ?? string.Empty)}";
                    try
                    {
                        // The URL is passed as the browser executable's only argument.
                        Process.Start(selected.Path, oto);
                    }
                    catch
                    {
                        // Yol doğrulanamadıysa Shell üzerinden dene
                        Process.Start(new ProcessStartInfo { FileName = oto, UseShellExecute = true });
                    }

                    // 5. Uygulamayı kapat
                    Application.Current.Shutdown();
                    // The finally block still runs after Shutdown and re-enables the button while
                    // the application closes.
                    return;
                }

                // Yetki istemleri
                if (status == 401)
                {
                    // A pending request on a machine that has never logged in gets the waiting
                    // message instead of a second request form.
                    if (LisansDepo.FlagOku("TalepGonderildi")
                        && !LisansDepo.FlagOku("GirisBasarili"))
                    {
                        var firmaOnay = _tenantConfig?.GosterilecekAd ?? _firma?.Ad ?? "yetkili firma";
                        MessageBox.Show(
                            $"Lisans talebiniz onay beklemesinde görünüyor.\n" +
                            $"Lütfen {firmaOnay} ile görüşün.",
                            "Onay Bekleniyor", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    MessageBox.Show("Lisans bulunamadı. Lisans talep formu açılıyor.",
                        "Lisans Bulunamadı", MessageBoxButton.OK, MessageBoxImage.Information);
                    AcLisansTalepPenceresi();
                    return;
                }

                // ApiClient marks an unreachable server with the string "ağ"; any other message is
                // shown as is, and null falls back to a generic text.
                if (hata == "ağ")
                {
                    MessageBox.Show("Sunucuya ulaşılamadı. İnternet bağlantınızı kontrol edin.",
                        "Bağlantı Hatası", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(hata ?? "Bir hata oluştu.", "Hata",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                BtnGiris.IsEnabled = true;
                BtnGiris.Content = "Giriş Yap";
            }
        }

        private void TxtTalepLink_Click(object sender, MouseButtonEventArgs e)
        {
            AcLisansTalepPenceresi();
        }

        /// <summary>
        /// Blocks duplicate requests with the same flag check as the 401 path, then shows the
        /// request form as a modal dialog owned by this window.
        /// </summary>
        private void AcLisansTalepPenceresi()
        {
            if (LisansDepo.FlagOku("TalepGonderildi")
                && !LisansDepo.FlagOku("GirisBasarili"))
            {
                var firmaOnay = _tenantConfig?.GosterilecekAd ?? _firma?.Ad ?? "yetkili firma";
                MessageBox.Show($"Lisans talebiniz onay beklemesinde görünüyor.\nOnaylanana kadar yeni talep gönderemezsiniz.\n\nLütfen {firmaOnay} ile görüşün.",
                    "Onay Bekleniyor", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var pencere = new LisansTalepWindow
            {
                Owner = this
            };
            pencere.ShowDialog();
        }

        /// <summary>
        /// Passes the tenant contact details and the current theme colours to the help dialog; the
        /// contact details are all null before the config arrives, and the name falls back to the
        /// local company name when the tenant name is blank.
        /// </summary>
        private void TxtYardim_Click(object sender, MouseButtonEventArgs e)
        {
            var firmaAd = _tenantConfig?.GosterilecekAd;
            if (string.IsNullOrWhiteSpace(firmaAd)) firmaAd = _firma.Ad;
            var telefon = _tenantConfig?.Telefon;
            var eposta = _tenantConfig?.Eposta;
            var adres = _tenantConfig?.Adres;

            var pencere = new YardimWindow(firmaAd, telefon, eposta, adres, _anaRenk, _ikincilRenk)
            {
                Owner = this
            };
            pencere.ShowDialog();
        }

        private void BtnKapat_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

        private void Kok_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Metin linkine tıklama pencereyi sürüklemesin
            if (e.OriginalSource is TextBlock || e.OriginalSource is System.Windows.Documents.Run)
            {
                return;
            }
            // DragMove works only while the left button is down and throws otherwise, so the call
            // is guarded by both the state check and the empty catch.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                try { DragMove(); } catch { }
            }
        }

        // -------- Renk yardımcıları --------
        private static Color RenkAyristir(string? hex, Color varsayilan)
        {
            // Accepts anything ColorConverter parses, such as "#2B2D42" or a named colour; blank
            // or unparsable input yields the given fallback.
            if (string.IsNullOrWhiteSpace(hex)) return varsayilan;
            try
            {
                return (Color)ColorConverter.ConvertFromString(hex);
            }
            catch { return varsayilan; }
        }

        /// <summary>
        /// Perceived luminance from 0 to 1 using channel weights 0.299, 0.587 and 0.114; white
        /// gives 1.0 and black gives 0.
        /// </summary>
        private static double Parlaklik(Color c) => (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;

        /// <summary>
        /// Sum of the per-channel absolute differences, from 0 for equal colours to 765 for black
        /// against white.
        /// </summary>
        private static int RenkFarki(Color a, Color b) =>
            Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);

        /// <summary>
        /// Moves dark colours halfway toward white and scales light ones to 60% of each channel,
        /// using the same 0.55 threshold as the label contrast. For example, (43,45,66) becomes
        /// (149,150,160), since 43+(255-43)*0.5 = 149 and the byte cast truncates 160.5; a light
        /// (200,200,200) becomes (120,120,120).
        /// </summary>
        private static Color KontrastTon(Color c)
        {
            double rate = Parlaklik(c) < 0.55 ? 0.5 : -0.4;
            if (rate >= 0)
            {
                return Color.FromRgb(
                    (byte)(c.R + (255 - c.R) * rate),
                    (byte)(c.G + (255 - c.G) * rate),
                    (byte)(c.B + (255 - c.B) * rate));
            }
            double f = 1 + rate;
            return Color.FromRgb((byte)(c.R * f), (byte)(c.G * f), (byte)(c.B * f));
        }
    }
}
