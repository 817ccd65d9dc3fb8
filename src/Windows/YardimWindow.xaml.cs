/*
 * Builds a modal help dialog from the company name, three optional contact fields and the theme's
 * primary colour, which tints the title bar. Each blank contact field collapses its whole row,
 * trimmed values fill the others, and a placeholder text appears only when all three are blank.
 * The window can be dragged by its body and closed with its button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Window = System.Windows.Window;

namespace GarviLia.Windows
{
    public partial class YardimWindow : Window
    {
        public YardimWindow(string firmaAd, string? telefon, string? eposta, string? adres, string? anaRenkHex, string? ikincilRenkHex)
        {
            InitializeComponent();

            // Tema rengi başlık şeridi için
            var ana = RenkAyristir(anaRenkHex, Color.FromRgb(0x2B, 0x2D, 0x42));
            BaslikBar.Background = new SolidColorBrush(ana);

            // A blank name falls back to a fixed placeholder string.
            TxtFirmaAd.Text = string.IsNullOrWhiteSpace(firmaAd) ? "B4B" : firmaAd;

            // Stays true only when every contact field is blank.
            bool hepsiBos = true;
            if (!string.IsNullOrWhiteSpace(telefon))
            {
                TxtTelefon.Text = telefon!.Trim();
                hepsiBos = false;
            }
            else
            {
                SatirTelefon.Visibility = Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(eposta))
            {
                TxtEposta.Text = eposta!.Trim();
                hepsiBos = false;
            }
            else
            {
                SatirEposta.Visibility = Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(adres))
            {
                TxtAdres.Text = adres!.Trim();
                hepsiBos = false;
            }
            else
            {
                SatirAdres.Visibility = Visibility.Collapsed;
            }

            if (hepsiBos)
            {
                TxtBos.Visibility = Visibility.Visible;
            }
        }

        private void BtnKapat_Click(object sender, RoutedEventArgs e) => Close();

        private void Kok_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check and the empty
            // catch.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                try { DragMove(); } catch { }
            }
        }

        /// <summary>
        /// Follows the same rule as the login window's helper: blank or unparsable input returns
        /// the fallback colour.
        /// </summary>
        private static Color RenkAyristir(string? hex, Color varsayilan)
        {
            if (string.IsNullOrWhiteSpace(hex)) return varsayilan;
            try
            {
                return (Color)ColorConverter.ConvertFromString(hex!);
            }
            catch
            {
                return varsayilan;
            }
        }
    }
}
