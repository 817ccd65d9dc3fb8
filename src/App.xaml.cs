/*
 * Runs the startup sequence in a fixed order. It enables TLS 1.2 and installs a global handler for
 * unhandled UI exceptions. It then runs three gates that can each end the process: the update
 * write step, the company domain check and the install step. Only when all three pass does it
 * clean up the temporary update file, register the default window icon and open the splash window.
 */
using System;
using System.Windows;
using GarviLia.Models;
using GarviLia.Services;
using GarviLia.Windows;

namespace GarviLia
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // .NET Framework 4.x'te TLS 1.2'yi uygulama düzeyinde aç (sunucu çağrıları için).
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            // Setting Handled keeps the application running after the error dialog instead of
            // terminating on any unhandled dispatcher exception.
            DispatcherUnhandledException += (s, ex) =>
            {
                MessageBox.Show($"Bir hata oluştu: {ex.Exception.Message}", "Uygulama Hatası",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                ex.Handled = true;
            };

            // The update step runs before the domain check, so an update launch with command-line
            // arguments can finish even when the settings carry no domain.
            if (GuncellemeServisi.YazmaAdimi(e.Args)) { Shutdown(); return; }

            // Domain kontrolü: domain boşsa kurulum dosyası bir firmaya ait değil.
            if (string.IsNullOrWhiteSpace(FirmaAyar.Yukle().Domain))
            {
                MessageBox.Show("Bu kurulum dosyası bir firmaya ait değil. " +
                    "Lütfen uygulamayı firmanızın indirme bağlantısından yeniden indirin.",
                    "Kurulum Dosyası", MessageBoxButton.OK, MessageBoxImage.Warning);
                Shutdown(); return;
            }

            // Kurulum adımı çalıştıysa çık.
            if (KurulumServisi.Calistir(e.Args)) { Shutdown(); return; }

            // Reached only on a normal launch, after every early-exit gate has passed.
            GuncellemeServisi.GeciciDosyayiTemizle();

            // Paket ikonunu ikonu olmayan tüm pencerelere uygula.
            var ikon = GorselYardimci.PaketIkonu();
            // The class handler fires on Loaded for every Window created afterwards and fills in
            // the packaged icon only where a window has none.
            if (ikon != null)
                EventManager.RegisterClassHandler(typeof(Window), Window.LoadedEvent,
                    new RoutedEventHandler((s, _) =>
                    {
                        if (s is Window w && w.Icon == null) w.Icon = ikon;
                    }));

            // The splash is the only window opened here, and the rest of the flow continues from
            // it.
            var splash = new SplashWindow();
            splash.Show();
        }
    }
}
