// Stand-in for the game engine's (UnityEngine) WWW and WWWForm: a real HTTP request, made when the WWW is
// constructed, so that a coroutine waiting on it resumes on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Builds a URL-encoded form body and sends an HTTP GET or POST; unlike Unity's WWW, which
    /// returns at once and downloads in the background, this constructor blocks until the response
    /// or a failure has set text or error.
    /// </summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
    }

    public class WWW
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public string text { get; private set; } = "";
        public string error { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = _client.Send(request);
                text = Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().Result);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = (e.InnerException ?? e).Message;
            }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
