using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// JSON requests to the cloud debugger server. With <c>ensureSuccess</c> an answer other than success fails the
    /// call; without it, a failed GET gives the type's default value.
    /// </summary>
    public static class HttpHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        public static async Task HttpPost(string url, object content, bool ensureSuccess = false)
        {
            var body = new StringContent(content == null ? string.Empty : JsonConvert.SerializeObject(content),
                Encoding.UTF8, "application/json");
            using (var response = await Client.PostAsync(url, body).ConfigureAwait(false))
            {
                if (ensureSuccess)
                {
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        public static async Task<T> HttpGet<T>(string url, bool ensureSuccess = false)
        {
            using (var response = await Client.GetAsync(url).ConfigureAwait(false))
            {
                if (ensureSuccess)
                {
                    response.EnsureSuccessStatusCode();
                }
                else if (!response.IsSuccessStatusCode)
                {
                    return default(T);
                }

                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
