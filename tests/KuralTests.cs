/*
 * These tests check three things without a server: how JsonHelper picks an error message from a
 * reply body, how it writes and reads flat JSON objects, and how BrowserDetection reads browser
 * entries from HKLM. The browser test writes real keys under LocalMachine, so it needs write
 * access there. It deletes both trees in finally so that a failed assert leaves nothing behind.
 */
using System.Collections.Generic;
using System.Linq;
using GarviLia.Services;
using Microsoft.Win32;
using Xunit;

namespace GarviLia.Tests
{
    public class KuralTests
    {
        [Fact]
        public void HataMesajiCikart_HataErrorsDetailTitleVeBosGovde()
        {
            // "hata" takes priority over "detail" when both are present.
            Assert.Equal("Lisans yok", JsonHelper.HataMesajiCikart("{\"hata\":\"Lisans yok\",\"detail\":\"d\"}"));
            // All messages from every "errors" key are joined with newlines in order, escaped
            // quotes are unescaped, and "title" is ignored.
            Assert.Equal("Ad \"boş\"\nŞifre kısa\nŞifre zayıf", JsonHelper.HataMesajiCikart(
                "{\"errors\":{\"Ad\":[\"Ad \\\"boş\\\"\"],\"Sifre\":[\"Şifre kısa\",\"Şifre zayıf\"]},\"title\":\"t\"}"));
            // Sunucunun \uXXXX kaçışlı Türkçe harfleri çözülür.
            Assert.Equal("Lisans bulunamadı.", JsonHelper.HataMesajiCikart("{\"hata\":\"Lisans bulunamad\\u0131.\"}"));
            Assert.Equal("Şifre kısa.", JsonHelper.HataMesajiCikart("{\"errors\":{\"Sifre\":[\"\\u015eifre k\\u0131sa.\"]}}"));
            // An empty "errors" object falls through, and "detail" is chosen before "title".
            Assert.Equal("Ayrıntı", JsonHelper.HataMesajiCikart("{\"errors\":{},\"title\":\"Başlık\",\"detail\":\"Ayrıntı\"}"));
            // With no hata, errors or detail, "title" is used, and the numeric "status" is
            // ignored.
            Assert.Equal("Başlık", JsonHelper.HataMesajiCikart("{\"status\":500,\"title\":\"Başlık\"}"));
            // A blank body and a non-JSON body, such as a proxy's HTML page, both give the fixed
            // fallback text.
            Assert.Equal("İşlem başarısız oldu.", JsonHelper.HataMesajiCikart(" "));
            Assert.Equal("İşlem başarısız oldu.", JsonHelper.HataMesajiCikart("<html>502</html>"));
        }

        [Fact]
        public void SerializeDictVeGetStringField_KacisliMetinCiplakDegerler()
        {
            // This mixes a string with quote, backslash, newline and tab, plus null, bool, int and
            // double values, to cover every way a value can be written.
            string json = JsonHelper.SerializeDict(new Dictionary<string, object>
            {
                ["metin"] = "a\"b\\c\nd\te",
                ["yok"] = null!,
                ["evet"] = true,
                ["sayi"] = 42,
                ["ondalik"] = 1.5
            });
            // Only strings are quoted and escaped; null, true and numbers are written bare, and
            // 1.5 keeps a dot.
            Assert.Equal("{\"metin\":\"a\\\"b\\\\c\\nd\\te\",\"yok\":null,\"evet\":true,\"sayi\":42,\"ondalik\":1.5}", json);
            Assert.Equal("a\"b\\c\nd\te", JsonHelper.GetStringField(json, "metin"));
            // The key lookup ignores case ("X" finds "x"), a space after the colon is allowed, and
            // \/ is unescaped to /.
            Assert.Equal("a/b", JsonHelper.GetStringField("{\"x\": \"a\\/b\"}", "X"));
            // A numeric value is not returned as a string, so the result is null, the same as for
            // a missing key.
            Assert.Null(JsonHelper.GetStringField(json, "sayi"));
            Assert.Null(JsonHelper.GetStringField(json, "olmayan"));
        }

        [Fact]
        public void BrowserDetection_AdVeTirnakliKomuttanExeYolu()
        {
            const string yol = @"SOFTWARE\Clients\StartMenuInternet\GarviLiaTestTarayici";
            // This is the 32-bit registry view of the same location, and it is used to check
            // deduplication.
            const string yol32 = @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet\GarviLiaTestTarayici";
            try
            {
                using (var k = Registry.LocalMachine.CreateSubKey(yol))
                {
                    // The key's default value is what becomes the browser's display name.
                    k.SetValue(null, "Test Tarayıcı");
                    using (var komut = k.CreateSubKey(@"shell\open\command"))
                        komut.SetValue(null, "\"C:\\Program Files\\Test\\test.exe\" --yeni-pencere");
                }
                // Aynı exe 32 bit kaydında da varsa bir kez listelenir.
                using (var komut = Registry.LocalMachine.CreateSubKey(yol32 + @"\shell\open\command"))
                    komut.SetValue(null, "\"c:\\program files\\test\\test.exe\"");

                // The filter on test.exe leaves out real browsers installed on the machine.
                var bulunan = BrowserDetection.GetBrowsers().Where(b => b.Path.ToLowerInvariant().Contains("test.exe")).ToList();
                // The two entries differ in case and in arguments but point to the same exe, so
                // exactly one result is expected. Its path comes from the 64-bit key's casing,
                // with the quotes and arguments stripped.
                Assert.Single(bulunan);
                Assert.Equal("Test Tarayıcı", bulunan[0].Name);
                Assert.Equal(@"C:\Program Files\Test\test.exe", bulunan[0].Path);
            }
            finally
            {
                // Passing false means no exception is thrown if a key was never created.
                Registry.LocalMachine.DeleteSubKeyTree(yol, false);
                Registry.LocalMachine.DeleteSubKeyTree(yol32, false);
            }
        }
    }
}
