// STAND-IN: firmanın B4B API sunucusunun yerine geçen küçük sunucu (gerçeği burada yok).
// Yalnızca GarviLia'nın ApiClient'ının yaptığı çağrılar vardır. Lisans girişi her istekte reddedilir.
using System.Collections.Concurrent;
using System.Text.Encodings.Web;

var builder = WebApplication.CreateBuilder(args);
// Türkçe karakterler \uXXXX yerine olduğu gibi yazılır.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
var app = builder.Build();

// tenant.json ve (varsa) surum.json bu dosyanın yanındadır.
string kok = app.Environment.ContentRootPath;
var talepler = new ConcurrentDictionary<string, Dictionary<string, string?>>(StringComparer.OrdinalIgnoreCase);
int sonId = 0;

// Lisans sunucusunun yerine geçtiği için hiçbir kullanıcı, anahtar veya ayar bu kontrolü geçemez.
app.MapPost("/api/v1/auth/lisans-login", () =>
    Results.Json(new { hata = "Bu makine için geçerli bir lisans bulunamadı." }, statusCode: 401));

app.MapPost("/api/v1/auth/lisans-talebi", (Dictionary<string, string?> talep) =>
{
    var hatalar = new[] { "ad", "kullaniciAdi", "sifre", "eposta", "cariAdi" }
        .Where(alan => string.IsNullOrWhiteSpace(talep.GetValueOrDefault(alan)))
        .ToDictionary(alan => alan, alan => new[] { alan + " alanı zorunludur." });
    if (hatalar.Count > 0)
        return Results.ValidationProblem(hatalar);

    talep["durum"] = "BEKLIYOR";
    talepler[talep["kullaniciAdi"]!.Trim()] = talep;
    return Results.Json(new { id = Interlocked.Increment(ref sonId).ToString() }, statusCode: 201);
});

app.MapGet("/api/v1/lisans/talep-durum", (string kullaniciAdi) =>
    talepler.TryGetValue(kullaniciAdi.Trim(), out var talep)
        ? Results.Json(new { durum = talep["durum"] })
        : Results.NotFound());

app.MapGet("/api/v1/tenant/config", () =>
    Results.Text(File.ReadAllText(Path.Combine(kok, "tenant.json")), "application/json"));

app.MapGet("/api/v1/lisans/surum", () =>
{
    string surum = Path.Combine(kok, "surum.json");
    return File.Exists(surum) ? Results.Text(File.ReadAllText(surum), "application/json") : Results.NoContent();
});

app.Run(app.Configuration["urls"] ?? "http://localhost:5080");
