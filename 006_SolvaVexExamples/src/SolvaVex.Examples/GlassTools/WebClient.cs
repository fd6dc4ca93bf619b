/*
 * Blocking wrapper over one HttpClient. Each call starts the async request and waits for it with
 * GetAwaiter().GetResult(), so exceptions reach callers unwrapped rather than as
 * AggregateException.
 */
using System;
using System.Net.Http;

namespace GlassTools
{
    sealed internal class WebClient : IDisposable
    {
        readonly private HttpClient client;

        public WebClient()
        {
            client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(11115);
        }

        internal string Get(string url)
        {
            // GetStringAsync throws HttpRequestException on a non-success status, and GlassClient
            // wraps that exception.
            return client.GetStringAsync(url).GetAwaiter().GetResult();
        }

        internal string Post(string url)
        {
            return Post(url, null);
        }

        internal string Post(string url, object value)
        {
            // The value is serialized as the JSON body, and null becomes the literal null. The
            // status code is not checked, so the response body is returned even on an error
            // status.
            return client.PostAsJsonAsync(url, value).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
