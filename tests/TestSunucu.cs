/*
 * An HttpListener on the fixed 5080 prefix answers every request with the current Durum and Govde.
 * It records the last request's path, body and headers and counts the requests. The constructor
 * starts the listening loop on a background task, and Dispose ends it by closing the listener. The
 * public fields are written by that loop without locks, and tests read them only after awaiting
 * the client call that caused the request.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GarviLia.Tests
{
    /// <summary>Paketteki ApiUrl'de (http://localhost:5080/) verilen cevabı dönen küçük sunucu; son isteği saklar.</summary>
    internal sealed class TestSunucu : IDisposable
    {
        private readonly HttpListener _dinleyici = new HttpListener();
        public int Durum;
        public string Govde;
        public int IstekSayisi;
        public string? SonYol, SonGovde;
        public NameValueCollection? SonBasliklar;

        public TestSunucu(int durum, string govde)
        {
            Durum = durum;
            Govde = govde;
            _dinleyici.Prefixes.Add("http://localhost:5080/");
            _dinleyici.Start();
            Task.Run(Dinle);
        }

        private async Task Dinle()
        {
            while (_dinleyici.IsListening)
            {
                HttpListenerContext c;
                // After Dispose closes the listener, GetContextAsync throws, and the loop exits
                // here.
                try { c = await _dinleyici.GetContextAsync(); } catch { return; }
                using (var okuyucu = new StreamReader(c.Request.InputStream, Encoding.UTF8))
                    SonGovde = okuyucu.ReadToEnd();
                // PathAndQuery keeps the query string, so tests can check how parameters were
                // encoded.
                SonYol = c.Request.Url.PathAndQuery;
                SonBasliklar = c.Request.Headers;
                IstekSayisi++;
                // Govde and Durum are read for each request, so changes made by a test apply from
                // the next request on.
                byte[] veri = Encoding.UTF8.GetBytes(Govde);
                c.Response.StatusCode = Durum;
                // The connection is closed after each reply, so a later request cannot reuse a
                // connection to a listener that is already disposed.
                c.Response.KeepAlive = false;
                c.Response.ContentLength64 = veri.Length;
                c.Response.OutputStream.Write(veri, 0, veri.Length);
                c.Response.Close();
            }
        }

        public void Dispose() => _dinleyici.Close();
    }
}
