/*
 * Calls a local HTTP server from the client side. The constructor builds the localhost endpoint
 * URLs once. Handshake makes a blocking GET and checks the reply, while RunMethod posts a method
 * identifier without waiting and passes the outcome to a callback. Replies are JSON pairs read
 * back as (bool, string) value tuples.
 */
using System;
using System.Net;
using System.Net.Http;

using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace SolvaVex.GlassTarget.Ipc.Client
{
    public class GlassTargetClient
    {
        private readonly WebClient webClient;
        private readonly Api api;

        public GlassTargetClient(ushort port)
        {
            webClient = new WebClient(new HttpClient());
            api = new Api(port);
        }

        public void Handshake()
        {
            try
            {
                var response =
                    JsonConvert.DeserializeObject<(bool, string)>(
                        webClient.Get(api.Handshake));
                var (success, message) = response;

                // Any reply other than exactly (true, "OK") counts as a failed handshake.
                // Transport errors are wrapped in GlassTargetClientException instead.
                if (!success || message != "OK")
                    throw new ApplicationException($"Server returned unexpected values. Expected (true, \"OK\"), got ({success}, \"{message}\")");
            }
            catch (HttpRequestException e)
            {
                throw new GlassTargetClientException("Could not handshake with target. See inner exception for details.", e);
            }
        }

        public void RunMethod(MethodIdentifier methodIdentifier, Action<(bool, string)> continuation)
        {
            try
            {
                // Returns as soon as the request starts. The continuation later receives either
                // the parsed reply or (false, reason). A cancelled request with no exception gets
                // the timeout text.
                webClient.PostAsync(api.RunMethod, new MethodIdentifierDto(methodIdentifier)).
                    ContinueWith(x => continuation(x.IsFaulted || x.IsCanceled
                        ? (false, x.Exception?.GetBaseException().Message ?? "The request to the target was cancelled (timed out).")
                        : JsonConvert.DeserializeObject<(bool, string)>(x.Result)));
            }
            catch (HttpRequestException e)
            {
                throw new GlassTargetClientException("Could not run method. See inner exception for details.", e);
            }
        }

        private class Api
        {
            public string RunMethod { get; }
            public string Handshake { get; }

            /// <summary>
            /// Both endpoints share the base address built from the port, so for port 55136 the
            /// handshake goes to /Meta/Handshake on localhost port 55136.
            /// </summary>
            public Api(ushort port)
            {
                var baseApi = $"http://localhost:{port}";

                RunMethod = $"{baseApi}/Execution/RunMethod";
                Handshake = $"{baseApi}/Meta/Handshake";
            }
        }
    }
}
