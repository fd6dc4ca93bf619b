// Stand-in for System.Web.Http.Owin's HttpMessageHandlerAdapter: turns the OWIN request into an HttpRequestMessage,
// hands it to Web API's HttpServer and writes the HttpResponseMessage back.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter
    {
        private readonly HttpMessageInvoker invoker;

        public HttpMessageHandlerAdapter(HttpMessageHandler messageHandler)
        {
            invoker = new HttpMessageInvoker(messageHandler, false);
        }

        public async Task Invoke(IOwinContext context, Func<Task> next)
        {
            var listenerContext = ((OwinContext)context).ListenerContext;
            var listenerRequest = listenerContext.Request;

            using (var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url))
            {
                if (listenerRequest.HasEntityBody)
                {
                    request.Content = new StreamContent(listenerRequest.InputStream);
                }

                foreach (var name in listenerRequest.Headers.AllKeys)
                {
                    var values = listenerRequest.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(name, values);
                    }
                }

                request.Properties["MS_OwinContext"] = context;

                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    // A body the action did not read is read to its end while the request still holds it: else
                    // Mono's HttpListener keeps the connection and reads the rest of it as the next request (400).
                    await listenerRequest.InputStream.CopyToAsync(Stream.Null);
                    var listenerResponse = listenerContext.Response;
                    listenerResponse.StatusCode = (int)response.StatusCode;
                    listenerResponse.StatusDescription = response.ReasonPhrase;

                    foreach (var header in response.Headers)
                    {
                        if (header.Key != "Transfer-Encoding")
                        {
                            listenerResponse.Headers[header.Key] = string.Join(", ", header.Value);
                        }
                    }

                    if (response.Content != null)
                    {
                        var body = await response.Content.ReadAsByteArrayAsync();
                        if (response.Content.Headers.ContentType != null)
                        {
                            listenerResponse.ContentType = response.Content.Headers.ContentType.ToString();
                        }
                        listenerResponse.ContentLength64 = body.Length;
                        await listenerResponse.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            }
        }
    }
}
