/*
 * ApiClient is run against TestSunucu, which listens on the port named in the packaged ApiUrl.
 * Each test opens a server with a fixed status and body, calls one ApiClient method, and checks
 * two things: the returned tuple or object, and what the server recorded (path, body, headers,
 * request count). Inside one using block, Durum and Govde are reassigned to switch the reply
 * without restarting the listener. Only one listener can hold the port at a time, so each server
 * is disposed before the next one starts, and the assembly attribute keeps the tests sequential.
 */
using System.Threading.Tasks;
using GarviLia.Models;
using GarviLia.Services;
using Xunit;

// Testler sırayla çalışır: test sunucusu tek port (5080) kullanır, Mono'da aynı kayıt defteri anahtarının açık tutamakları durumu paylaşır.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarviLia.Tests
{
    /// <summary>Pencerelerin ApiClient üzerinden yaptığı işler; hepsi paketteki ApiUrl'deki test sunucusunu kullanır.</summary>
    public class ApiClientTests
    {
        [Fact]
        public async Task Giris_LisansYoksaSunucununMesajiVeAgYoksaAgIsareti()
        {
            // Both values come from this machine's real store and registry, so the assertions
            // below only check that they reach the body unchanged.
            string guid = LisansDepo.LisansGuid();
            string imza = SystemInfoCollector.DonanimImza();
            using (var s = new TestSunucu(401, "{\"hata\":\"Lisans bulunamadı.\"}"))
            {
                var sonuc = await ApiClient.LisansLoginAsync("ali", "gizli123", guid, imza);
                // The tuple is (success, status, reply, error): on a 401 there is no reply object
                // and the error text is the body's "hata" field.
                Assert.Equal((false, 401, (LisansLoginYaniti?)null, "Lisans bulunamadı."), sonuc);
                Assert.Equal("/api/v1/auth/lisans-login", s.SonYol);
                Assert.Equal("ali", JsonHelper.GetStringField(s.SonGovde!, "kullaniciAdi"));
                Assert.Equal(guid, JsonHelper.GetStringField(s.SonGovde!, "lisansGuid"));
                Assert.Equal(imza, JsonHelper.GetStringField(s.SonGovde!, "donanimImza"));
                // The header is expected to carry the packaged Domain, which PaketVeMakineTests
                // shows is "localhost".
                Assert.Equal("localhost", s.SonBasliklar!["X-B4B-Domain"]);
            }
            // The using block has closed the listener, so nothing answers on the port and the call
            // is expected to return the network marker "ağ" instead of a server message.
            var (basarili, _, _, hata) = await ApiClient.LisansLoginAsync("ali", "gizli123", guid, imza);
            Assert.False(basarili);
            Assert.Equal("ağ", hata);
        }

        [Fact]
        public async Task LisansTalebi_KabuldeTalepNoHatadaDogrulamaMesajlari()
        {
            using (var s = new TestSunucu(201, "{\"id\":\"17\"}"))
            {
                // The fourth argument is empty; the body is still expected to contain vergiNo as
                // an empty string rather than leave it out.
                var kabul = await ApiClient.LisansTalebiAsync("Ali", "Veli", "ali@firma.com", "", "ali", "gizli123",
                    "Firma", "guid", "imza", "PC", "{}", il: "İzmir");
                // On 201 the third element is the "id" string taken from the body, here "17".
                Assert.Equal((true, 201, "17", (string?)null), kabul);
                Assert.Equal("İzmir", JsonHelper.GetStringField(s.SonGovde!, "il"));
                Assert.Equal("", JsonHelper.GetStringField(s.SonGovde!, "vergiNo"));

                s.Durum = 400;
                // This is a validation-problem body with two fields; "title" is present but should
                // not be used while "errors" has entries.
                s.Govde = "{\"title\":\"Doğrulama\",\"errors\":{\"Eposta\":[\"E-posta geçersiz.\"],\"Sifre\":[\"Şifre kısa.\"]}}";
                var red = await ApiClient.LisansTalebiAsync("Ali", "", "x", "", "ali", "1", "Firma", "g", "i", "PC", "{}");
                // Every message under "errors" is expected in order, joined by a single newline.
                Assert.Equal((false, 400, (string?)null, "E-posta geçersiz.\nŞifre kısa."), red);
            }
        }

        [Fact]
        public async Task GirisEkraniVeYardim_FirmaGorunumuVeKayitAlanlari()
        {
            using (var s = new TestSunucu(200, "{\"firmaAdi\":\"Demo\",\"sirketAdi\":\"Demo A.Ş.\",\"anaRenk\":\"#112233\"," +
                "\"ikincilRenk\":\"#445566\",\"telefon\":\"0212\",\"eposta\":\"a@b.c\",\"adres\":\"İstanbul\"," +
                "\"kayitAlanlari\":{\"adres\":{\"aktif\":true,\"zorunlu\":false},\"il\":{\"aktif\":true,\"zorunlu\":true}," +
                "\"ilce\":{\"aktif\":false,\"zorunlu\":true},\"vergiNo\":{\"aktif\":true, \"zorunlu\":true}}}"))
            {
                TenantConfigOzet t = (await ApiClient.TenantConfigAsync())!;
                // Both firmaAdi and sirketAdi are given, and the display name is expected to be
                // sirketAdi.
                Assert.Equal("Demo A.Ş.", t.GosterilecekAd);
                Assert.Equal(("#112233", "#445566"), (t.AnaRenk, t.IkincilRenk));
                Assert.Equal(("0212", "a@b.c", "İstanbul"), (t.Telefon, t.Eposta, t.Adres));
                var k = t.KayitAlanlari;
                Assert.Equal((true, false), (k.Adres.Aktif, k.Adres.Zorunlu));
                Assert.Equal((true, true), (k.Il.Aktif, k.Il.Zorunlu));
                // aktif false with zorunlu true is kept as sent, so the two flags are read
                // independently.
                Assert.Equal((false, true), (k.Ilce.Aktif, k.Ilce.Zorunlu));
                // vergiDairesi is missing from kayitAlanlari, so both of its flags are expected to
                // be false.
                Assert.Equal((false, false), (k.VergiDairesi.Aktif, k.VergiDairesi.Zorunlu));
                Assert.Equal((true, true), (k.VergiNo.Aktif, k.VergiNo.Zorunlu));

                s.Durum = 500;
                // A 500 reply is expected to give null rather than throw.
                Assert.Null(await ApiClient.TenantConfigAsync());
            }
        }

        [Fact]
        public async Task TalepDurumu_DurumVeRedNedeni()
        {
            using (var s = new TestSunucu(200, "{\"durum\":\"REDDEDILDI\",\"reddetmeNedeni\":\"Cari bulunamadı\"}"))
            {
                // The name is trimmed before the call, and the inner space is URL-encoded as %20
                // in the query.
                Assert.Equal(("REDDEDILDI", "Cari bulunamadı"), await ApiClient.TalepDurumAsync(" ali veli "));
                Assert.Equal("/api/v1/lisans/talep-durum?kullaniciAdi=ali%20veli", s.SonYol);

                // A whitespace-only name gives ("YOK", null) without any request, which is why the
                // count below is still 1.
                Assert.Equal(("YOK", (string?)null), await ApiClient.TalepDurumAsync("  "));
                Assert.Equal(1, s.IstekSayisi);
            }
        }

        [Fact]
        public async Task Guncelleme_SurumKontroluVeYazmaAdimiArgumanlari()
        {
            using (var s = new TestSunucu(204, ""))
            {
                // A 204 with an empty body means there is no version info, so null is expected.
                Assert.Null(await ApiClient.SurumKontrolAsync());

                s.Durum = 200;
                s.Govde = "{\"guncelSurum\":\"2.1.0\",\"indirmeUrl\":\"http://localhost:5080/GarviLia.exe\",\"zorunlu\":true}";
                SurumBilgi surum = (await ApiClient.SurumKontrolAsync())!;
                Assert.Equal(("2.1.0", "http://localhost:5080/GarviLia.exe", true), (surum.guncelSurum, surum.indirmeUrl, surum.zorunlu));
            }
            // The write step is not taken for an empty array, nor when YazArgumani comes after
            // another argument.
            Assert.False(GuncellemeServisi.YazmaAdimi(new string[0]));
            Assert.False(GuncellemeServisi.YazmaAdimi(new[] { "--baska", GuncellemeServisi.YazArgumani }));
        }
    }
}
