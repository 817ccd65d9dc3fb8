/*
 * These tests check the embedded firma.json, the LisansDepo store and the machine signature on the
 * machine that runs the tests. The LisansDepo test overwrites real saved credentials and a flag,
 * so it reads the old values first and writes them back in finally.
 */
using System;
using GarviLia.Models;
using GarviLia.Services;
using Xunit;

namespace GarviLia.Tests
{
    public class PaketVeMakineTests
    {
        [Fact]
        public void FirmaAyar_GomuluPaketiOkur()
        {
            FirmaAyar firma = FirmaAyar.Yukle();
            Assert.Equal("localhost", firma.Domain);
            Assert.Equal("http://localhost:5080/", firma.ApiUrl);
            Assert.Equal("demo", firma.Kod);
            // The expected value is the default color, so the embedded package either leaves
            // AnaRenk empty or sets it to that same value.
            Assert.Equal("#2B2D42", firma.EfektifAnaRenk);
        }

        [Fact]
        public void LisansDepo_HesapIsaretVeGuidSaklanir()
        {
            var (eskiKadi, eskiSifre) = LisansDepo.KimlikOku();
            bool eskiIsaret = LisansDepo.FlagOku("TalepGonderildi");
            try
            {
                LisansDepo.KimlikKaydet("ali.veli", "Şifre 123!");
                Assert.Equal(("ali.veli", "Şifre 123!"), LisansDepo.KimlikOku());
                LisansDepo.FlagYaz("TalepGonderildi", true);
                Assert.True(LisansDepo.FlagOku("TalepGonderildi"));
                LisansDepo.FlagYaz("TalepGonderildi", false);
                Assert.False(LisansDepo.FlagOku("TalepGonderildi"));
                // A flag that was never written is expected to read as false.
                Assert.False(LisansDepo.FlagOku("HicYazilmadi"));
                Assert.True(Guid.TryParse(LisansDepo.LisansGuid(), out _));
                // The GUID is expected to stay the same across calls, not be regenerated each
                // time.
                Assert.Equal(LisansDepo.LisansGuid(), LisansDepo.LisansGuid());
            }
            finally
            {
                LisansDepo.KimlikKaydet(eskiKadi, eskiSifre);
                LisansDepo.FlagYaz("TalepGonderildi", eskiIsaret);
            }
        }

        [Fact]
        public void SystemInfoCollector_ImzaSabitVeBilgilerJsonNesnesi()
        {
            string imza = SystemInfoCollector.DonanimImza();
            // A SHA-256 digest is 32 bytes; as uppercase hex with the dashes removed, that gives
            // 64 characters.
            Assert.Matches("^[0-9A-F]{64}$", imza);
            Assert.Equal(imza, SystemInfoCollector.DonanimImza());

            string json = JsonHelper.SerializeObject(SystemInfoCollector.Collect());
            Assert.StartsWith("{", json);
            Assert.Equal(Environment.MachineName, JsonHelper.GetStringField(json, "MachineName"));
        }
    }
}
