using GarviLia.Services;

namespace GarviLia.Models
{
    /// <summary>
    /// Firma paketi ayarları: EXE'ye gömülü firma.json.
    /// </summary>
    public sealed class FirmaAyar
    {
        public string Domain { get; set; } = string.Empty;
        public string ApiUrl { get; set; } = string.Empty;
        public string? Kod { get; set; }
        public string? Ad { get; set; }
        public string? AnaRenk { get; set; }
        public string? IkincilRenk { get; set; }

        /// <summary>Firmanın ana rengi; boşsa varsayılan #2B2D42.</summary>
        public string EfektifAnaRenk => string.IsNullOrWhiteSpace(AnaRenk) ? "#2B2D42" : AnaRenk!;

        /// <summary>Firmanın ikincil rengi; boşsa varsayılan #E63958.</summary>
        public string EfektifIkincilRenk => string.IsNullOrWhiteSpace(IkincilRenk) ? "#E63958" : IkincilRenk!;

        /// <summary>Gömülü firma.json'u okur; yoksa boş ayar döner (paket bir firmaya ait değil).</summary>
        public static FirmaAyar Yukle()
        {
            string? json = PaketAyari.FirmaJson;
            if (string.IsNullOrWhiteSpace(json)) return new FirmaAyar();
            return JsonHelper.Deserialize<FirmaAyar>(json!) ?? new FirmaAyar();
        }
    }
}
