namespace GarviLia.Models
{
    /// <summary>GET api/v1/lisans/surum cevabı: en güncel sürüm ve indirme adresi.</summary>
    public sealed class SurumBilgi
    {
        public string guncelSurum { get; set; } = string.Empty;
        public string indirmeUrl { get; set; } = string.Empty;
        public bool zorunlu { get; set; }
    }
}
