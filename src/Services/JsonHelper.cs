/*
 * Provides the small JSON toolkit the services use in place of a full parser. Typed reading and
 * writing use DataContractJsonSerializer with the simple dictionary format. Flat request bodies
 * are built by hand in SerializeDict. Single values are picked out of response text by searching
 * for the quoted key in GetStringField. HataMesajiCikart combines these searches with brace
 * matching and regular expressions to turn an error response into one display message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace GarviLia.Services
{
    /// <summary>
    /// Basit JSON yardımcıları: DataContractJsonSerializer (SimpleDictionaryFormat) ile serialize/deserialize,
    /// sözlükler için elle JSON encode ve basit alan okuma.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// API'den gelen JSON'u SimpleDictionaryFormat ile T tipine deserialize eder.
        /// </summary>
        public static T? Deserialize<T>(string json) where T : class
        {
            // The simple dictionary format reads dictionaries as plain JSON objects rather than
            // arrays of key/value pairs. Invalid JSON or a shape that does not fit T makes
            // ReadObject throw.
            var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
            var serializer = new DataContractJsonSerializer(typeof(T), settings);
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T?)serializer.ReadObject(ms);
            }
        }

        /// <summary>
        /// Nesneyi SimpleDictionaryFormat ile serialize eder (JSON).
        /// </summary>
        public static string SerializeObject(object obj)
        {
            var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
            var serializer = new DataContractJsonSerializer(obj.GetType(), settings);
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Sözlüğü elle JSON'a çevirir — null, bool ve sayılar çıplak, diğer değerler kaçışlı string olarak yazılır.
        /// </summary>
        public static string SerializeDict(Dictionary<string, object> dict)
        {
            // The first flag puts commas only between pairs, giving for example
            // {"a":"x","b":true,"c":3}.
            var sb = new StringBuilder("{");
            bool first = true;
            foreach (var kvp in dict)
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append('"').Append(Escape(kvp.Key)).Append('"').Append(':');
                if (kvp.Value == null)
                    sb.Append("null");
                else if (kvp.Value is bool b)
                    sb.Append(b ? "true" : "false");
                else if (kvp.Value is int || kvp.Value is long || kvp.Value is double || kvp.Value is decimal || kvp.Value is float)
                    sb.Append(Convert.ToString(kvp.Value, CultureInfo.InvariantCulture));
                else
                    sb.Append('"').Append(Escape(kvp.Value.ToString()!)).Append('"');
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// JSON metninden ilk eşleşen string alanın değerini okur (basit parser — iç içe nesneleri ayırt etmez).
        /// Örn: GetStringField(json, "kullanici_adi")
        /// </summary>
        public static string? GetStringField(string json, string fieldName)
        {
            // Returns null for empty text, a missing key, or a value that is not a quoted string
            // (a number, null or an object); only the first occurrence of the key is examined.
            if (string.IsNullOrEmpty(json)) return null;
            string pattern = "\"" + fieldName + "\"";
            int idx = json.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
            if (idx < 0) return null;
            idx += pattern.Length;
            // skip `:` + whitespace
            while (idx < json.Length && (json[idx] == ' ' || json[idx] == ':' || json[idx] == '\t')) idx++;
            if (idx >= json.Length) return null;
            if (json[idx] == '"')
            {
                idx++;
                var sb = new StringBuilder();
                while (idx < json.Length && json[idx] != '"')
                {
                    // Handles the common escapes; any other escaped character is kept as itself,
                    // so \/ yields /.
                    if (json[idx] == '\\' && idx + 1 < json.Length)
                    {
                        idx++;
                        switch (json[idx])
                        {
                            case '"': sb.Append('"'); break;
                            case '\\': sb.Append('\\'); break;
                            case 'n': sb.Append('\n'); break;
                            case 'r': sb.Append('\r'); break;
                            case 't': sb.Append('\t'); break;
                            case 'u':
                                if (idx + 4 < json.Length && int.TryParse(json.Substring(idx + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int kod)) { sb.Append((char)kod); idx += 4; }
                                else sb.Append('u');
                                break;
                            default: sb.Append(json[idx]); break;
                        }
                    }
                    else
                        sb.Append(json[idx]);
                    idx++;
                }
                // An unterminated string returns whatever was read up to the end of the text.
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// API hata cevapları ASP.NET ValidationProblemDetails biçimindedir:
        /// {"status":400,"errors":{"SifreHash":["mesaj"]},"detail":"..."}.
        /// Önce "errors" içindeki somut sebebi bulur (kullanıcıya asıl neden görünsün diye),
        /// bulamazsa klasik "hata" / "detail" / "title" alanlarına düşer.
        /// </summary>
        public static string HataMesajiCikart(string json)
        {
            // Order of preference: hata, then every message inside errors, then detail, then
            // title, then the fixed fallback text.
            if (string.IsNullOrWhiteSpace(json))
                return "İşlem başarısız oldu.";

            string? hata = GetStringField(json, "hata");
            if (!string.IsNullOrWhiteSpace(hata))
                return hata!;

            // "errors" içindeki her dizi değerini topla (gerçek sebep buradadır, örn: şifre bulunamadı).
            int errIdx = json.IndexOf("\"errors\"", StringComparison.OrdinalIgnoreCase);
            if (errIdx >= 0)
            {
                // errIdx + 8 skips the quoted key itself; the depth count then finds the end of
                // the errors object in the same way as the tenant config scan.
                int objStart = json.IndexOf('{', errIdx + 8);
                if (objStart >= 0)
                {
                    int depth = 0, objEnd = objStart;
                    for (int i = objStart; i < json.Length; i++)
                    {
                        if (json[i] == '{') depth++;
                        else if (json[i] == '}') { depth--; if (depth == 0) { objEnd = i; break; } }
                    }
                    string errObj = json.Substring(objStart, objEnd - objStart + 1);
                    var parcalar = new System.Collections.Generic.List<string>();
                    // Each ':[...]' array inside errors is matched, then each quoted string in it,
                    // so {"A":["x"],"B":["y","z"]} gives x, y and z joined by line breaks.
                    foreach (System.Text.RegularExpressions.Match dizi in System.Text.RegularExpressions.Regex.Matches(errObj, ":\\s*\\[([^\\]]*)\\]"))
                    {
                        foreach (System.Text.RegularExpressions.Match deger in System.Text.RegularExpressions.Regex.Matches(dizi.Groups[1].Value, "\"((?:[^\"\\\\]|\\\\.)*)\""))
                        {
                            string metin = System.Text.RegularExpressions.Regex.Replace(deger.Groups[1].Value, "\\\\(?:\\\\|u([0-9a-fA-F]{4}))",
                                m => m.Groups[1].Success ? ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString() : m.Value).Replace("\\\"", "\"").Replace("\\\\", "\\").Replace("\\n", "\n").Replace("\\r", "").Replace("\\t", " ");
                            if (!string.IsNullOrWhiteSpace(metin)) parcalar.Add(metin);
                        }
                    }
                    if (parcalar.Count > 0)
                        return string.Join("\n", parcalar);
                }
            }

            // ValidationProblemDetails `errors` alanı yoksa düz sebebi dene.
            string? detay = GetStringField(json, "detail");
            if (!string.IsNullOrWhiteSpace(detay))
                return detay!;

            string? baslik = GetStringField(json, "title");
            if (!string.IsNullOrWhiteSpace(baslik))
                return baslik!;

            return "İşlem başarısız oldu.";
        }

        /// <summary>
        /// Backslashes are escaped first so the backslashes added for quotes and control characters
        /// are not doubled.
        /// </summary>
        private static string Escape(string s)
        {
            if (s == null) return string.Empty;
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }
    }
}
