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
            return client.GetStringAsync(url).Result;
        }

        internal string Post(string url)
        {
            return Post(url, null);
        }

        internal string Post(string url, object value)
        {
            return client.PostAsJsonAsync(url, value).Result.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
