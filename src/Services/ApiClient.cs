/*
 * Wraps the server's HTTP API in static async methods that share one HttpClient, built once from
 * FirmaAyar settings with a base address, a domain header and a 30-second timeout. The two auth
 * calls build a flat JSON body with JsonHelper.SerializeDict and post it. They return a tuple of
 * success flag, status code, parsed payload and error text; network failures and timeouts become
 * status 0 with the text "ağ". The GET calls instead turn every failure into null or "YOK". Tenant
 * config is read key by key with JsonHelper.GetStringField, plus a brace-matching scan for the
 * nested kayitAlanlari object.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GarviLia.Models;

namespace GarviLia.Services
{
    public static class ApiClient
    {
        /// <summary>
        /// Assigned only in the static constructor, so its base address, default header and timeout
        /// stay fixed for the life of the process and apply to every call below.
        /// </summary>
        private static readonly HttpClient _client;

        /// <summary>
        /// Runs once before the first use of any ApiClient member, so FirmaAyar.Yukle must succeed
        /// here; an exception would surface as a TypeInitializationException on every later call.
        /// </summary>
        static ApiClient()
        {
            FirmaAyar ayar = FirmaAyar.Yukle();
            // Trimming and then adding one slash leaves exactly one, so a base ending in "/api" or
            // "/api//" both become "/api/"; without the trailing slash the relative paths below
            // would replace the last base segment instead of being appended to it.
            _client = new HttpClient
            {
                BaseAddress = new System.Uri(ayar.ApiUrl.TrimEnd('/') + "/")
            };
            // Added as a default header, so every request sent through _client carries the
            // configured domain, including image downloads.
            _client.DefaultRequestHeaders.Add("X-B4B-Domain", ayar.Domain);
            // When this elapses HttpClient throws TaskCanceledException, which each method catches
            // and reports the same way as a network failure.
            _client.Timeout = System.TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Only HTTP 200 counts as success; Yanit then holds the deserialized body and Hata is
        /// null. Any other status returns that code with the server's error text from CikartHata. A
        /// transport failure or timeout returns status 0 and "ağ", and any other exception returns
        /// status 0 with its message.
        /// </summary>
        public static async Task<(bool Basarili, int StatusCode, LisansLoginYaniti? Yanit, string Hata)> LisansLoginAsync(
            string kullaniciAdi, string sifre, string lisansGuid, string donanimImza)
        {
            try
            {
                var dict = new Dictionary<string, object>
                {
                    ["kullaniciAdi"] = kullaniciAdi,
                    ["sifre"] = sifre,
                    ["lisansGuid"] = lisansGuid,
                    ["donanimImza"] = donanimImza
                };
                // All four values are strings, so SerializeDict writes each one as a quoted,
                // escaped JSON string.
                string json = JsonHelper.SerializeDict(dict);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage resp = await _client.PostAsync("api/v1/auth/lisans-login", content);
                // The body is read before the status check because both the success path and the
                // error path parse it.
                string body = await resp.Content.ReadAsStringAsync();

                if (resp.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // If a 200 body does not fit LisansLoginYaniti, the exception falls to the
                    // last catch and the call reports failure with status 0.
                    LisansLoginYaniti? sonuc = JsonHelper.Deserialize<LisansLoginYaniti>(body);
                    return (true, 200, sonuc, null);
                }

                string hata = CikartHata(body);
                return (false, (int)resp.StatusCode, null, hata);
            }
            catch (HttpRequestException)
            {
                // Connection-level failures land here with status 0, which callers can tell apart
                // from any real HTTP status.
                return (false, 0, null, "ağ");
            }
            catch (TaskCanceledException)
            {
                return (false, 0, null, "ağ");
            }
            catch (System.Exception ex)
            {
                return (false, 0, null, ex.Message);
            }
        }

        /// <summary>
        /// Success is only HTTP 201 Created. Null optional address and tax fields are sent as empty
        /// strings, so every key is always present in the JSON. Error handling matches
        /// LisansLoginAsync.
        /// </summary>
        public static async Task<(bool Basarili, int StatusCode, string? TalepId, string Hata)> LisansTalebiAsync(
            string ad, string soyad, string eposta, string telefon, string kullaniciAdi, string sifre,
            string cariAdi, string lisansGuid, string donanimImza, string bilgisayarAdi, string donanimBilgi,
            string? adres = null, string? il = null, string? ilce = null, string? vergiDairesi = null, string? vergiNo = null)
        {
            try
            {
                var dict = new Dictionary<string, object>
                {
                    ["ad"] = ad,
                    ["soyad"] = soyad,
                    ["eposta"] = eposta,
                    ["telefon"] = telefon,
                    ["kullaniciAdi"] = kullaniciAdi,
                    ["sifre"] = sifre,
                    ["cariAdi"] = cariAdi,
                    ["lisansGuid"] = lisansGuid,
                    ["donanimImza"] = donanimImza,
                    ["bilgisayarAdi"] = bilgisayarAdi,
                    ["donanimBilgi"] = donanimBilgi,
                    ["adres"] = adres ?? string.Empty,
                    ["il"] = il ?? string.Empty,
                    ["ilce"] = ilce ?? string.Empty,
                    ["vergiDairesi"] = vergiDairesi ?? string.Empty,
                    ["vergiNo"] = vergiNo ?? string.Empty
                };
                string json = JsonHelper.SerializeDict(dict);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage resp = await _client.PostAsync("api/v1/auth/lisans-talebi", content);
                string body = await resp.Content.ReadAsStringAsync();

                if (resp.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    // GetStringField reads only quoted values, so a numeric id comes back as null
                    // while the call still reports success.
                    string? id = JsonHelper.GetStringField(body, "id");
                    return (true, 201, id, null);
                }

                string hata = CikartHata(body);
                return (false, (int)resp.StatusCode, null, hata);
            }
            catch (HttpRequestException)
            {
                return (false, 0, null, "ağ");
            }
            catch (TaskCanceledException)
            {
                return (false, 0, null, "ağ");
            }
            catch (System.Exception ex)
            {
                return (false, 0, null, ex.Message);
            }
        }

        /// <summary>
        /// Null covers every failure as well as a 204, including timeouts and bodies that do not
        /// fit SurumBilgi, so a null result cannot tell "nothing published" from an error.
        /// </summary>
        public static async Task<SurumBilgi?> SurumKontrolAsync()
        {
            try
            {
                HttpResponseMessage resp = await _client.GetAsync("api/v1/lisans/surum");
                // A 204 passes IsSuccessStatusCode, so it is checked first and returns null
                // without deserializing an empty body.
                if (resp.StatusCode == System.Net.HttpStatusCode.NoContent)
                    return null;
                if (!resp.IsSuccessStatusCode)
                    return null;

                string body = await resp.Content.ReadAsStringAsync();
                return JsonHelper.Deserialize<SurumBilgi>(body);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lisans talebinin onay durumunu sorgular.
        /// Durum bulunamazsa veya istek başarısızsa "YOK" döner.
        /// </summary>
        public static async Task<(string Durum, string? Neden)> TalepDurumAsync(string kullaniciAdi)
        {
            try
            {
                // Blank names return "YOK" without a request; otherwise the name is trimmed and
                // escaped for the query string, so "a b " becomes "a%20b".
                if (string.IsNullOrWhiteSpace(kullaniciAdi))
                    return ("YOK", null);
                HttpResponseMessage resp = await _client.GetAsync(
                    "api/v1/lisans/talep-durum?kullaniciAdi=" + System.Uri.EscapeDataString(kullaniciAdi.Trim()));
                if (!resp.IsSuccessStatusCode)
                    return ("YOK", null);
                string body = await resp.Content.ReadAsStringAsync();
                string? d = JsonHelper.GetStringField(body, "durum");
                string? n = JsonHelper.GetStringField(body, "reddetmeNedeni");
                // A missing, non-string or blank durum gives "YOK". The rejection reason is
                // returned whatever the status, so {"durum":"X","reddetmeNedeni":null} gives ("X",
                // null).
                return (string.IsNullOrWhiteSpace(d) ? "YOK" : d, n);
            }
            catch
            {
                return ("YOK", null);
            }
        }

/// <summary>Müşteriye özel UI config; istek başarısızsa null.</summary>
public static async Task<TenantConfigOzet?> TenantConfigAsync()
{
    try
    {
        // Each property takes the value at the first occurrence of its key anywhere in the body;
        // it is null when the key is absent or that value is not a quoted string.
        HttpResponseMessage resp = await _client.GetAsync("api/v1/tenant/config");
        // A non-success status returns null without reading the body.
        if (!resp.IsSuccessStatusCode) return null;
        string body = await resp.Content.ReadAsStringAsync();
        return new TenantConfigOzet
        {
            FirmaAdi = JsonHelper.GetStringField(body, "firmaAdi"),
            SirketAdi = JsonHelper.GetStringField(body, "sirketAdi"),
            LogoUrl = JsonHelper.GetStringField(body, "logoUrl"),
            AnaRenk = JsonHelper.GetStringField(body, "anaRenk"),
            IkincilRenk = JsonHelper.GetStringField(body, "ikincilRenk"),
            Telefon = JsonHelper.GetStringField(body, "telefon"),
            Eposta = JsonHelper.GetStringField(body, "eposta"),
            Adres = JsonHelper.GetStringField(body, "adres"),
            KayitAlanlari = KayitAlanlariCikart(body)
        };
    }
    catch
    {
        return null;
    }
}

/// <summary>Tenant config JSON'undaki kayitAlanlari nesnesini ayrıştırır.</summary>
private static KayitAlanlariOzet KayitAlanlariCikart(string json)
{
    // Starts with every Aktif and Zorunlu false and returns that unchanged when the key, its
    // opening brace or any later step fails, so a bad config never throws out of here.
    var k = new KayitAlanlariOzet();
    try
    {
        const string key = "\"kayitAlanlari\"";
        // The key is matched case-insensitively with its quotes, and the first '{' after it is
        // taken as the object's start.
        int k0 = json.IndexOf(key, System.StringComparison.OrdinalIgnoreCase);
        if (k0 < 0) return k;
        int obj = json.IndexOf('{', k0 + key.Length);
        if (obj < 0) return k;

        // nesne kapanışını bul (iç içe alan nesneleri derinlikle atlanır)
        int depth = 0, end = obj;
        // Counting depth from the opening brace finds its matching close: in
        // {"adres":{"aktif":true}} depth reaches 2 inside and returns to 0 only at the last brace.
        // If no match is found, end stays at obj and the block is just "{".
        for (int i = obj; i < json.Length; i++)
        {
            if (json[i] == '{') depth++;
            else if (json[i] == '}') { depth--; if (depth == 0) { end = i; break; } }
        }
        // The length end - obj + 1 keeps both the opening and the closing brace.
        string block = json.Substring(obj, end - obj + 1);

        // Each field is looked up only inside this block, so keys of the same name elsewhere in
        // the body are not matched.
        k.Adres = CikartAlanAyar(block, "adres");
        k.Il = CikartAlanAyar(block, "il");
        k.Ilce = CikartAlanAyar(block, "ilce");
        k.VergiDairesi = CikartAlanAyar(block, "vergiDairesi");
        k.VergiNo = CikartAlanAyar(block, "vergiNo");
    }
    catch { }
    return k;
}

/// <summary>kayitAlanlari içindeki tek bir alan nesnesinden aktif/zorunlu bilgilerini çıkarır.</summary>
private static KayitAlaniAyar CikartAlanAyar(string block, string alanAdi)
{
    // Repeats the brace scan one level down: it finds the field's object inside the block and
    // reads its aktif and zorunlu flags, leaving both false on any miss.
    var a = new KayitAlaniAyar();
    try
    {
        // The surrounding quotes make the name match exact, so searching for "il" does not hit
        // "ilce".
        int idx = block.IndexOf("\"" + alanAdi + "\"", System.StringComparison.OrdinalIgnoreCase);
        if (idx < 0) return a;
        // alanAdi.Length + 2 skips the name and both of its quotes before the search for the
        // field's opening brace.
        int obj = block.IndexOf('{', idx + alanAdi.Length + 2);
        if (obj < 0) return a;

        int depth = 0, end = obj;
        for (int i = obj; i < block.Length; i++)
        {
            if (block[i] == '{') depth++;
            else if (block[i] == '}') { depth--; if (depth == 0) { end = i; break; } }
        }
        string ob = block.Substring(obj, end - obj + 1);

        a.Aktif = GetBoolField(ob, "aktif");
        a.Zorunlu = GetBoolField(ob, "zorunlu");
    }
    catch { }
    return a;
}

/// <summary>
/// Returns true only when the value after the key, once spaces, tabs and colons are skipped, starts
/// with true in any case. So "aktif": true gives true, while "aktif":"true", a line break before
/// the value, or a missing key give false.
/// </summary>
private static bool GetBoolField(string json, string fieldName)
{
    string pattern = "\"" + fieldName + "\"";
    int idx = json.IndexOf(pattern, System.StringComparison.OrdinalIgnoreCase);
    if (idx < 0) return false;
    idx += pattern.Length;
    while (idx < json.Length && (json[idx] == ' ' || json[idx] == ':' || json[idx] == '\t')) idx++;
    if (idx >= json.Length) return false;
    // IndexOf from idx equalling idx checks for a prefix; a "true" found later in the text does
    // not count.
    return json.IndexOf("true", idx, System.StringComparison.OrdinalIgnoreCase) == idx;
}

/// <summary>
/// A relative url resolves against the API base address, while an absolute one is used as given;
/// either way the default domain header is sent. Blank urls, non-success statuses and exceptions
/// return null.
/// </summary>
public static async Task<byte[]?> GorselIndirAsync(string url)
{
    if (string.IsNullOrWhiteSpace(url)) return null;
    try
    {
        HttpResponseMessage resp = await _client.GetAsync(url);
        if (!resp.IsSuccessStatusCode) return null;
        return await resp.Content.ReadAsByteArrayAsync();
    }
    catch
    {
        return null;
    }
}

        /// <summary>
        /// Both auth calls use this to turn an error body into display text in the same way.
        /// </summary>
        private static string CikartHata(string json)
            => JsonHelper.HataMesajiCikart(json);
    }

    /// <summary>API'den gelen müşteriye özel UI config özeti.</summary>
    public sealed class TenantConfigOzet
    {
        /// <summary>
        /// Each string property stays null when the config lacks that key or its value is not a
        /// quoted string.
        /// </summary>
        public string? FirmaAdi { get; set; }
        public string? SirketAdi { get; set; }
        public string? LogoUrl { get; set; }
        public string? AnaRenk { get; set; }
        public string? IkincilRenk { get; set; }
        public string? Telefon { get; set; }
        public string? Eposta { get; set; }
        public string? Adres { get; set; }
        /// <summary>Ekranda/pencerede görünecek ad: SirketAdi varsa o, yoksa FirmaAdi.</summary>
        public string? GosterilecekAd => string.IsNullOrWhiteSpace(SirketAdi) ? FirmaAdi : SirketAdi;
        /// <summary>Müşteri iletişim bilgilerinden en az biri dolu mu?</summary>
        public bool IletisimVarMi =>
            !string.IsNullOrWhiteSpace(Telefon) ||
            !string.IsNullOrWhiteSpace(Eposta) ||
            !string.IsNullOrWhiteSpace(Adres);
        /// <summary>Lisans kayıt formunda Adres/İl/İlçe/Vergi Dairesi/Vergi No alanları.</summary>
        public KayitAlanlariOzet KayitAlanlari { get; set; } = new KayitAlanlariOzet();
    }

    /// <summary>
    /// Every entry is created up front, so code can read Adres.Aktif and the others without null
    /// checks even when parsing fails.
    /// </summary>
    public sealed class KayitAlanlariOzet
    {
        public KayitAlaniAyar Adres { get; set; } = new KayitAlaniAyar();
        public KayitAlaniAyar Il { get; set; } = new KayitAlaniAyar();
        public KayitAlaniAyar Ilce { get; set; } = new KayitAlaniAyar();
        public KayitAlaniAyar VergiDairesi { get; set; } = new KayitAlaniAyar();
        public KayitAlaniAyar VergiNo { get; set; } = new KayitAlaniAyar();
    }

    /// <summary>
    /// Both flags default to false; CikartAlanAyar sets them from the aktif and zorunlu keys.
    /// </summary>
    public sealed class KayitAlaniAyar
    {
        public bool Aktif { get; set; }
        public bool Zorunlu { get; set; }
    }
}
