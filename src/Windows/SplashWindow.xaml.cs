/*
 * Shows a branded splash screen and then hands over to the login window. Colours come from the
 * local company settings and the logo from the embedded vendor image, with a text fallback. After
 * the first render an update check runs; if it returns true the application shuts down, otherwise
 * a 1.8 second one-shot timer opens MainWindow and closes the splash.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using GarviLia.Models;
using GarviLia.Services;

namespace GarviLia.Windows
{
    public partial class SplashWindow : Window
    {
        private readonly DispatcherTimer _timer;

        public SplashWindow()
        {
            InitializeComponent();
            UygulaFirmaStili();
            YukleLogoYaDaMetin();

            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1800) };
            _timer.Tick += (s, e) =>
            {
                // The timer is stopped first so the tick fires only once; the new window is shown
                // before the splash closes, so a window stays open throughout.
                _timer.Stop();
                var main = new MainWindow();
                main.Show();
                Close();
            };
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The timer starts only after the update check finishes, so the 1.8 seconds count from
            // that point.
            if (await GuncellemeServisi.KontrolEtAsync())
            {
                Application.Current.Shutdown();
                return;
            }
            _timer.Start();
        }

        private void UygulaFirmaStili()
        {
            // Any load or parse failure keeps the XAML colours; if the primary colour fails, the
            // secondary one is never applied.
            try
            {
                var firma = FirmaAyar.Yukle();
                var anaColor = (Color)ColorConverter.ConvertFromString(firma.EfektifAnaRenk);
                FirmaAdTextBlock.Foreground = new SolidColorBrush(anaColor);
                var ikinciColor = (Color)ColorConverter.ConvertFromString(firma.EfektifIkincilRenk);
                ProgressBarYukleme.Foreground = new SolidColorBrush(ikinciColor);
            }
            catch
            {
                // Varsayılan renkler korunur
            }
        }

        private void YukleLogoYaDaMetin()
        {
            // Önce gömülü logo, yoksa "MITENOR" metni
            var bitmap = GorselYardimci.VendorLogo();
            if (bitmap != null)
            {
                LogoImage.Source = bitmap;
                LogoImage.Visibility = Visibility.Visible;
                FirmaAdTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                FirmaAdTextBlock.Text = "MITENOR";
                LogoImage.Visibility = Visibility.Collapsed;
                FirmaAdTextBlock.Visibility = Visibility.Visible;
            }
        }
    }
}
