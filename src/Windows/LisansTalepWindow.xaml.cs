/*
 * Shows the license request form and sends it to the server together with hardware details. The
 * constructor styles the form from the stored company settings. After load, it asks the server
 * which optional address and tax fields to show and which of them are required. On submit, the
 * input is validated against fixed rules and those server settings. The hardware data is then
 * collected, and the request is posted. A successful reply stores the credentials and a flag, then
 * closes the form.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using GarviLia.Models;
using GarviLia.Services;

namespace GarviLia.Windows
{
    /// <summary>
    /// Lisans talebi formu. Kullanıcı firma ve iletişim bilgilerini girer,
    /// talep donanım bilgileriyle birlikte sunucuya iletilir.
    /// </summary>
    public partial class LisansTalepWindow : Window
    {
        /// <summary>
        /// Loaded once in the constructor and used only for colors and the displayed company name.
        /// </summary>
        private readonly FirmaAyar _firma;

        /// <summary>
        /// These defaults stay in effect when the tenant config cannot be fetched or leaves a field
        /// out, and BtnGonder_Click validates against whatever these fields hold when it runs.
        /// </summary>
        private KayitAlaniAyar _ayarAdres = new KayitAlaniAyar();
        private KayitAlaniAyar _ayarIl = new KayitAlaniAyar();
        private KayitAlaniAyar _ayarIlce = new KayitAlaniAyar();
        private KayitAlaniAyar _ayarVergiDairesi = new KayitAlaniAyar();
        private KayitAlaniAyar _ayarVergiNo = new KayitAlaniAyar();

        public LisansTalepWindow()
        {
            InitializeComponent();
            _firma = FirmaAyar.Yukle();
            UygulaFirmaStili();
            // Runs without blocking, so the form can be used before the server replies, and a
            // submit that early is validated against the default settings.
            Loaded += async (s, e) => await YukleKayitAlanlariAsync();
        }

        private void UygulaFirmaStili()
        {
            // İkincil renk → gönder butonu
            try
            {
                // An unparsable or missing color string throws and lands in the catch, which sets
                // only a fixed background and leaves the text color as the XAML defines it.
                var renk = (Color)ColorConverter.ConvertFromString(_firma.EfektifIkincilRenk);
                BtnGonder.Background = new SolidColorBrush(renk);
                // Weighted luma scaled to 0..1 picks readable text: for (230,57,88) it is
                // (68.77+33.46+10.03)/255 ≈ 0.44 < 0.6, so white text, while pure white gives 1.0
                // and dark text.
                double yogunluk = (0.299 * renk.R + 0.587 * renk.G + 0.114 * renk.B) / 255.0;
                BtnGonder.Foreground = new SolidColorBrush(
                    yogunluk < 0.6 ? Color.FromRgb(255, 255, 255) : Color.FromRgb(31, 41, 55));
            }
            catch { BtnGonder.Background = new SolidColorBrush(Color.FromRgb(230, 57, 88)); }
            try
            {
                var renk = (Color)ColorConverter.ConvertFromString(_firma.EfektifAnaRenk);
                FirmaAdTextBlock.Foreground = new SolidColorBrush(renk);
            }
            catch { FirmaAdTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(43, 45, 66)); }

            // Logo: gömülü logo → yoksa firma adı
            FirmaAdTextBlock.Text = _firma.Ad ?? "MiteNor";
            // The name is set first so it is already in place when the logo path fails and the
            // text block is shown instead.
            try
            {
                // A null logo is turned into an exception so that one catch handles both a missing
                // logo and a failed load.
                LogoImage.Source = GorselYardimci.GomuluLogo() ?? throw new InvalidOperationException("Logo yok");
                LogoImage.Visibility = Visibility.Visible;
                FirmaAdTextBlock.Visibility = Visibility.Collapsed;
            }
            catch
            {
                LogoImage.Visibility = Visibility.Collapsed;
                FirmaAdTextBlock.Visibility = Visibility.Visible;
            }
        }

        /* ───── Firma Kaydı: Alan görünürlüğü ───── */

        private async System.Threading.Tasks.Task YukleKayitAlanlariAsync()
        {
            // Any failure is swallowed, leaving the XAML layout and the default field settings
            // untouched.
            try
            {
                var tenant = await ApiClient.TenantConfigAsync();
                var alanlar = tenant?.KayitAlanlari;
                // A null tenant or field list returns early without touching field visibility.
                if (alanlar == null) return;

                // Each missing entry gets a fresh default object, so later code never meets a null
                // setting.
                _ayarAdres        = alanlar.Adres        ?? new KayitAlaniAyar();
                _ayarIl           = alanlar.Il           ?? new KayitAlaniAyar();
                _ayarIlce         = alanlar.Ilce         ?? new KayitAlaniAyar();
                _ayarVergiDairesi = alanlar.VergiDairesi  ?? new KayitAlaniAyar();
                _ayarVergiNo      = alanlar.VergiNo      ?? new KayitAlaniAyar();

                UygulaAlanGorunurlugu(PnlAdres,        LblAdres,        "Firma Adresi",   _ayarAdres);
                UygulaAlanGorunurlugu(PnlIl,            LblIl,           "İl",             _ayarIl);
                UygulaAlanGorunurlugu(PnlIlce,          LblIlce,         "İlçe",           _ayarIlce);
                UygulaAlanGorunurlugu(PnlVergiDairesi,  LblVergiDairesi, "Vergi Dairesi",  _ayarVergiDairesi);
                UygulaAlanGorunurlugu(PnlVergiNo,       LblVergiNo,      "Vergi No",       _ayarVergiNo);
            }
            catch { }
        }

        private static void UygulaAlanGorunurlugu(
            System.Windows.Controls.Panel panel,
            System.Windows.Controls.TextBlock etiket,
            string etiketMetni,
            KayitAlaniAyar ayar)
        {
            // Inactive fields are collapsed and keep their XAML label, so only active fields get a
            // rebuilt label.
            panel.Visibility = ayar.Aktif ? Visibility.Visible : Visibility.Collapsed;
            if (!ayar.Aktif) return;

            // Clearing first means repeated calls replace the label rather than appending to it,
            // and a required field gets a separately colored " *" run.
            etiket.Inlines.Clear();
            etiket.Inlines.Add(new System.Windows.Documents.Run(etiketMetni));
            if (ayar.Zorunlu)
                etiket.Inlines.Add(new System.Windows.Documents.Run(" *")
                {
                    Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(230, 57, 88))
                });
        }

        private async void BtnGonder_Click(object sender, RoutedEventArgs e)
        {
            // Every field except the password is trimmed, so surrounding spaces in a password are
            // kept and count toward its length.
            string cariAdi       = TxtCariAdi.Text.Trim();
            string adSoyad       = TxtAdSoyad.Text.Trim();
            string kullaniciAdi  = TxtKullaniciAdi.Text.Trim();
            string sifre         = PbSifre.Password;
            string eposta        = TxtEposta.Text.Trim();
            string telefon       = TxtTelefon.Text.Trim();
            string adres         = TxtAdres.Text.Trim();
            string il            = TxtIl.Text.Trim();
            string ilce          = TxtIlce.Text.Trim();
            string vergiDairesi  = TxtVergiDairesi.Text.Trim();
            string vergiNo       = TxtVergiNo.Text.Trim();

            // Zorunlu alanlar
            if (string.IsNullOrWhiteSpace(cariAdi) || string.IsNullOrWhiteSpace(adSoyad)
                || string.IsNullOrWhiteSpace(kullaniciAdi) || string.IsNullOrWhiteSpace(sifre)
                || string.IsNullOrWhiteSpace(eposta))
            {
                // These five fields are required whatever the tenant config says, and they are
                // checked before any server-driven rule.
                MessageBox.Show("Lütfen zorunlu alanları (*) doldurunuz.",
                    "Eksik Bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Opsiyonel alan doğrulaması
            if (_ayarAdres.Aktif && _ayarAdres.Zorunlu && string.IsNullOrWhiteSpace(adres))
            {
                // An optional field is required only when it is both active and required, and the
                // checks stop at the first failure in display order.
                MessageBox.Show("Firma Adresi zorunludur.", "Eksik Bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_ayarIl.Aktif && _ayarIl.Zorunlu && string.IsNullOrWhiteSpace(il))
            {
                MessageBox.Show("İl zorunludur.", "Eksik Bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_ayarIlce.Aktif && _ayarIlce.Zorunlu && string.IsNullOrWhiteSpace(ilce))
            {
                MessageBox.Show("İlçe zorunludur.", "Eksik Bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_ayarVergiDairesi.Aktif && _ayarVergiDairesi.Zorunlu && string.IsNullOrWhiteSpace(vergiDairesi))
            {
                MessageBox.Show("Vergi Dairesi zorunludur.", "Eksik Bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_ayarVergiNo.Aktif && _ayarVergiNo.Zorunlu && string.IsNullOrWhiteSpace(vergiNo))
            {
                MessageBox.Show("Vergi No zorunludur.", "Eksik Bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Whitespace-only passwords were already rejected above, so this length check only
            // counts characters of a non-blank password.
            if (sifre.Length < 8)
            {
                MessageBox.Show("Şifre en az 8 karakter olmalıdır.", "Hatalı Şifre",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!Regex.IsMatch(eposta, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                MessageBox.Show("Geçerli bir e-posta adresi giriniz.", "Hatalı E-Posta",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // "Ad Soyad" tek alan → ad ve soyad
            var parcalar = adSoyad.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Splitting at most in two keeps everything after the first space as the surname: "Ali
            // Veli Can" gives "Ali" and "Veli Can", and a single word leaves the surname empty.
            string adi      = parcalar.Length > 0 ? parcalar[0] : adSoyad;
            string soyadi   = parcalar.Length > 1 ? parcalar[1] : string.Empty;

            // Disabling the button stops a second submit during the await, and the finally block
            // restores it on success, error or exception.
            BtnGonder.IsEnabled = false;
            BtnGonder.Content = "Gönderiliyor...";
            try
            {
                // Hardware signature, license GUID, machine name and a serialized hardware
                // snapshot are gathered at submit time; an exception here is not caught in this
                // method, but the finally still runs.
                string donanimImza = SystemInfoCollector.DonanimImza();
                string lguid       = LisansDepo.LisansGuid();
                string cihaz       = Environment.MachineName;
                string donanimJson = JsonHelper.SerializeObject(SystemInfoCollector.Collect());

                var (ok, _, talepNo, hata) = await ApiClient.LisansTalebiAsync(
                    adi, soyadi, eposta, telefon,
                    kullaniciAdi, sifre,
                    cariAdi, lguid, donanimImza, cihaz, donanimJson,
                    adres, il, ilce, vergiDairesi, vergiNo);

                if (ok)
                {
                    // Credentials and the "TalepGonderildi" flag are stored only after a
                    // successful reply, before the confirmation and Close.
                    LisansDepo.KimlikKaydet(kullaniciAdi, sifre);
                    LisansDepo.FlagYaz("TalepGonderildi", true);
                    MessageBox.Show(
                        $"Lisans talebiniz alındı.\nYetkili onayladıktan sonra giriş yapabilirsiniz.\n\nTalep No: {talepNo ?? "—"}",
                        "Talep Alındı", MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();
                }
                else
                {
                    // The literal "ağ" marks a network failure and gets its own message, other
                    // errors show the returned text, and a null error falls back to a generic one.
                    if (hata == "ağ")
                        MessageBox.Show("Sunucuya ulaşılamadı. İnternet bağlantınızı kontrol edin.",
                            "Bağlantı Hatası", MessageBoxButton.OK, MessageBoxImage.Error);
                    else
                        MessageBox.Show(hata ?? "Bir hata oluştu.", "Hata",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                BtnGonder.IsEnabled = true;
                BtnGonder.Content = "Talebi Gönder";
            }
        }

        /// <summary>
        /// Closes without sending anything or storing any data.
        /// </summary>
        private void BtnIptal_Click(object sender, RoutedEventArgs e) => Close();
    }
}
