namespace GarviLia.Models
{
    /// <summary>POST api/v1/auth/lisans-login başarılı (200) cevabı.</summary>
    public sealed class LisansLoginYaniti
    {
        public string? otoGirisKodu { get; set; }
    }
}
