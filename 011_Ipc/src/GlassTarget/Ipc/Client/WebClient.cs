/*
 * Thin wrapper over HttpClient that returns response bodies as strings. It offers blocking Get and
 * Post variants and an awaitable PostAsync, and request values are sent as JSON bodies.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace SolvaVex.GlassTarget.Ipc.Client
{
    internal class WebClient
    {
        private readonly HttpClient client;

        public WebClient(HttpClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Blocks the calling thread until the body arrives; GetStringAsync throws
        /// HttpRequestException for a non-success status.
        /// </summary>
        internal string Get(string url) => client.GetStringAsync(url).GetAwaiter().GetResult();
        internal string Post(string url) => Post(url, null);

        internal string Post(string url, object value) =>
            client.PostAsJsonAsync(url, value).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();

        /// <summary>
        /// Two awaits are needed: one for the response and one for reading its content.
        /// </summary>
        internal async Task<string> PostAsync(string url, object value) => 
            await (await client.PostAsJsonAsync(url, value)).Content.ReadAsStringAsync();

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
