using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolvaVex.Infrastructure.Common;

namespace SolvaVex.Tests.Share
{
    /// <summary>
    /// The cloud debugger server and its blob store as the dump uploader speaks to them, on 127.0.0.1; the address
    /// setting points at it while it runs.
    /// </summary>
    internal sealed class CloudDebuggerTestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, byte[]> _blocks = new ConcurrentDictionary<string, byte[]>();
        private readonly string _previousServer = Environment.GetEnvironmentVariable(ServerConsts.CloudDebuggerServerSetting);

        public CloudDebuggerTestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Environment.SetEnvironmentVariable(ServerConsts.CloudDebuggerServerSetting, Address);
            Task.Run(Serve);
        }

        public string Address { get; }

        public HttpStatusCode BlockStatus { get; set; } = HttpStatusCode.Created;

        public ConcurrentDictionary<string, byte[]> Blobs { get; } = new ConcurrentDictionary<string, byte[]>();

        public ConcurrentQueue<NameValueCollection> SnapshotInfos { get; } = new ConcurrentQueue<NameValueCollection>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context.Request, context.Response);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var query = request.QueryString;
            if (path == "/api/uploadsnapshot/sas")
            {
                Write(response, $"{{\"Url\":\"{Address}/blobs/{query["filename"]}?sv=test\"}}");
            }
            else if (path == "/api/uploadsnapshot/dumpexists")
            {
                Write(response, Blobs.ContainsKey(query["filename"]) ? "true" : "false");
            }
            else if (path == "/api/debugsession/updatesnapshot" && request.HttpMethod == "POST")
            {
                SnapshotInfos.Enqueue(query);
            }
            else if (path.StartsWith("/blobs/") && request.HttpMethod == "PUT" && query["sv"] == "test")
            {
                var blob = path.Substring("/blobs/".Length);
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                if (query["comp"] == "block")
                {
                    response.StatusCode = (int) BlockStatus;
                    if (BlockStatus == HttpStatusCode.Created)
                    {
                        _blocks[blob + "/" + query["blockid"]] = body.ToArray();
                    }
                    else
                    {
                        response.StatusDescription = "Server Busy";
                    }
                }
                else if (query["comp"] == "blocklist")
                {
                    var ids = Encoding.UTF8.GetString(body.ToArray()).Split(new[] {"<Latest>"}, StringSplitOptions.None).Skip(1)
                        .Select(part => part.Substring(0, part.IndexOf("</Latest>", StringComparison.Ordinal)));
                    Blobs[blob] = ids.SelectMany(id => _blocks[blob + "/" + id]).ToArray();
                    response.StatusCode = (int) HttpStatusCode.Created;
                }
            }
            else
            {
                response.StatusCode = (int) HttpStatusCode.NotFound;
            }
        }

        private static void Write(HttpListenerResponse response, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(ServerConsts.CloudDebuggerServerSetting, _previousServer);
            _listener.Close();
        }
    }
}
