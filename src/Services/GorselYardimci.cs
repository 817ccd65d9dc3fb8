using System.IO;
using System.Windows.Media.Imaging;

namespace GarviLia.Services
{
    /// <summary>
    /// Görsel yükleme yardımcıları (sunucudan gelen byte[] -> BitmapImage).
    /// </summary>
    public static class GorselYardimci
    {
/// <summary>
/// Müşteri logosu: önce paket EXE'sine gömülü logoyu, yoksa uygulama kaynağındaki logo.png'yi kullanır.
/// </summary>
public static BitmapImage? GomuluLogo()
{
    // Embedded bytes take precedence. If they are null, empty or undecodable, the packaged
    // logo.png is used.
    BitmapImage? b = BytelardanBitmap(PaketAyari.Logo);
    return b ?? PackKaynagi("pack://application:,,,/Assets/logo.png");
}

/// <summary>EXE'ye gömülü paket ikonundan görsel üretir; yoksa null.</summary>
public static System.Windows.Media.ImageSource? PaketIkonu()
{
    byte[] b = PaketAyari.Ikon;
    if (b == null || b.Length == 0) return null;
    try
    {
        using (var ms = new MemoryStream(b))
        {
            // OnLoad reads the whole stream now, so disposing the MemoryStream afterwards is
            // allowed. Freeze lets the frame be used from other threads.
            var frame = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            frame.Freeze();
            return frame;
        }
    }
    catch
    {
        return null;
    }
}

/// <summary>Ürün / üretici logosu.</summary>
public static BitmapImage? VendorLogo() => PackKaynagi("pack://application:,,,/Assets/mitenor-logo.png");

/// <summary>
/// A missing resource or a decode failure returns null.
/// </summary>
private static BitmapImage? PackKaynagi(string packUri)
{
    try
    {
        var info = System.Windows.Application.GetResourceStream(new System.Uri(packUri, System.UriKind.Absolute));
        if (info == null) return null;
        using (var s = info.Stream)
        {
            return AkistanBitmap(s);
        }
    }
    catch
    {
        return null;
    }
}

/// <summary>Ham byte[] görselden BitmapImage üretir (sunucudan indirilen logo için).</summary>
public static BitmapImage? BytelardanBitmap(byte[]? veri)
{
    if (veri == null || veri.Length == 0) return null;
    try
    {
        using (var ms = new MemoryStream(veri))
        {
            return AkistanBitmap(ms);
        }
    }
    catch
    {
        return null;
    }
}

        /// <summary>
        /// CacheOption must be set between BeginInit and EndInit. Callers dispose the stream right
        /// after this returns, so the data must be fully loaded here. Decode exceptions propagate
        /// to the callers' catch blocks.
        /// </summary>
        private static BitmapImage AkistanBitmap(Stream s)
        {
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = s;
            bi.EndInit();
            bi.Freeze();
            return bi;
        }
    }
}
