// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        static readonly List<Task> pending = new List<Task>();
        volatile bool done;
        string textValue = "", errorValue;

        // With a form: POST application/x-www-form-urlencoded, as Unity sent a WWWForm of plain fields. Without: GET.
        public WWW(string url, WWWForm form)
        {
            byte[] body = form != null ? form.data : null;
            pending.Add(Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(body != null ? HttpMethod.Post : HttpMethod.Get, url);
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        textValue = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync());
                        if (!response.IsSuccessStatusCode) errorValue = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (HttpRequestException) { errorValue = "Cannot connect to destination host"; }
                catch (TaskCanceledException) { errorValue = "Request timeout"; }
                catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException) { errorValue = "Malformed URL"; }
                finally { done = true; }
            }));
        }

        // The loopback answer arrives within the frame, so runs on the virtual clock are repeatable.
        internal static void WaitForPending()
        {
            if (pending.Count == 0) return;
            // The wait is capped at 10 s, and the list is then cleared even if a request is still
            // running, so later calls no longer wait for it.
            try { Task.WaitAll(pending.ToArray(), 10000); } catch (AggregateException) { }
            pending.Clear();
        }

        public bool isDone { get { return done; } }
        public string text { get { return done ? textValue : ""; } }
        public string error { get { return done ? errorValue : null; } }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }

    public class WWWForm
    {
        List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                    sb.Append(sb.Length > 0 ? "&" : "").Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
