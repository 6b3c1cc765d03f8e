// Stand-in for the Unity engine: WWW (reads file: URLs and http(s) on this machine; any other host is unreachable).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<(string text, string error)> fetch;
        string body = "", err;

        /// <summary>
        /// Only file URLs and http or https on the local machine are read in this stub; any other
        /// host gets a resolve error at once, where Unity's WWW would send the request.
        /// </summary>
        public WWW(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { err = "Malformed URL: " + url; return; }
            if (uri.IsFile)
            {
                try { body = File.ReadAllText(uri.LocalPath); }
                catch (Exception) { err = "Couldn't open file " + uri.LocalPath; }
            }
            else if ((uri.Scheme == "http" || uri.Scheme == "https") && (uri.Host == "127.0.0.1" || uri.Host == "localhost" || uri.Host == "[::1]"))
                fetch = Fetch(uri);
            else
                err = "Couldn't resolve host '" + uri.Host + "'";
        }

        static async Task<(string, string)> Fetch(Uri uri)
        {
            try
            {
                using var resp = await client.GetAsync(uri).ConfigureAwait(false);
                string text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                return resp.IsSuccessStatusCode ? (text, null) : (text, (int)resp.StatusCode + " " + resp.ReasonPhrase);
            }
            catch (Exception e) { return ("", e is TaskCanceledException ? "Request timed out" : "Couldn't connect to host: " + e.Message); }
        }

        public bool isDone => fetch == null || fetch.IsCompleted;

        public string error => isDone && fetch != null ? fetch.Result.error : err;

        public string text => fetch == null ? body : fetch.IsCompleted ? fetch.Result.text ?? "" : "";

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
