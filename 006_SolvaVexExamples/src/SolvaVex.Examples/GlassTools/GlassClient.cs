/*
 * Blocking HTTP client for a local server on a given port. Api builds every endpoint URL once from
 * that port. Each public method fills an Api template, calls WebClient Get or Post, and
 * deserializes the JSON reply with Newtonsoft. HttpRequestException from the transport is wrapped
 * in GlassClientRequestFailedException. Replies shaped as a (success, error) pair raise
 * GlassException when success is false, and GetSession also checks the session's structure and
 * raises GlassClientConversionException. Disposing the client disposes its WebClient.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using Ipc = SolvaVex.GlassTarget.Ipc;
using Newtonsoft.Json;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.CloudDebugger.Protocol.State;
using SolvaVex.CloudDebugger.Protocol.Glass;

namespace GlassTools
{
    sealed public class GlassClient : IDisposable
    {
        readonly private WebClient webClient;
        readonly private Api api;

        public GlassClient(int serverPort)
        {
            api = new Api(serverPort);
            webClient = new WebClient();
        }

        /// <summary>
        /// A null value stays null, and string.Format renders null as empty text, so the query gets
        /// an empty value such as "methodIdentifier=&amp;line=3". Other values are percent-encoded,
        /// e.g. "A B" becomes "A%20B" and "&amp;" becomes "%26", so they cannot split the query
        /// string.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : Uri.EscapeDataString(value);
        }

        public OzDebuggingSession GetSession()
        {
            // The checks run in order. A JSON null yields null. A session flagged with a
            // predict-engine exception is returned unchecked, even without snapshots. Otherwise
            // the session needs at least one snapshot, the first snapshot needs an initial state,
            // and that state needs at least one debugged method. Only the first snapshot is
            // examined.
            OzDebuggingSession convertSession(string json)
            {
                var session = JsonConvert.DeserializeObject<OzDebuggingSession>(json);

                if (session == null)
                {
                    return null;
                }

                if (session.PredictEngineExceptionOccured)
                {
                    return session;
                }

                if (session.Snapshots == null || !session.Snapshots.Any())
                {
                    // The raw JSON goes into the message so an unexpected reply can be seen in the
                    // exception text.
                    throw new GlassClientConversionException("No snapshot exist. Json: \r\n" + json);
                }

                var debuggerState = session.Snapshots.First().InitialState;

                if (debuggerState == null)
                {
                    throw new GlassClientConversionException("No initial state exist.");
                }

                if (debuggerState.DebuggedMethods == null || !debuggerState.DebuggedMethods.Any())
                {
                    throw new GlassClientConversionException("No method exist.");
                }

                return session;
            }
            try
            {
                // Only HttpRequestException is caught here, so conversion exceptions from the
                // local function reach the caller unwrapped.
                return convertSession(webClient.Get(api.GetSession));
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not retreive session. See innter exception for details.", httpException);
            }
        }

        public void ResetDebugSession()
        {
            try
            {
                // The request URL carries the fixed Guid.Empty sessionId built in Api. The reply
                // body is ignored.
                webClient.Post(api.ResetSession);
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not reset debug session. See inner exception for details.", httpException);
            }
        }

        public OzDebuggerState GetStateOnSteppedIn(string methodIdentifier, int lineNumber, int columnNumber, OzDebuggerState debuggerState)
        {
            try
            {
                var requestUrl = string.Format(api.GetStateOnSteppedIn, Escape(methodIdentifier), lineNumber, columnNumber);
                return JsonConvert.DeserializeObject<OzDebuggerState>(webClient.Post(requestUrl, debuggerState));
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not retreive state. See inner exception for details.", httpException);
            }
        }

        public OzDebuggerState GetStateOnChangedIteration(int predictPartId, string iterationNumber, OzDebuggerState debuggerState)
        {
            try
            {
                // The part id is inserted as a number, and the iteration text is escaped into the
                // newIterationIndex parameter.
                var requestUrl = string.Format(api.GetStateOnChangedIteration, predictPartId, Escape(iterationNumber));
                return JsonConvert.DeserializeObject<OzDebuggerState>(webClient.Post(requestUrl, debuggerState));
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not retreive iteration state. See inner exception for details.", httpException);
            }
        }

        public void RunProcess(string debugEngine, string executablePath, string arguments)
        {
            try
            {
                var requestUrl = string.Format(api.GlassRunProcess, Escape(debugEngine), Escape(executablePath), Escape(arguments));
                // Newtonsoft reads a ValueTuple from Item1 and Item2 properties, so the reply must
                // use those names. With no value given, Post sends a JSON null body.
                var (success, error) = JsonConvert.DeserializeObject<(bool, string)>(webClient.Post(requestUrl));
                if (!success)
                {
                    // This GlassException is not an HttpRequestException, so the catch below lets
                    // it pass to the caller unwrapped.
                    throw new GlassException("Could not run process. Message: " + error);
                }
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to start new process. See innter exception for details.", httpException);
            }
        }

        public void ConnectToTarget(string readyEventName, ushort port)
        {
            try
            {
                var requestUrl = string.Format(api.GlassConnectToTarget, Escape(readyEventName), port);
                // Unlike RunProcess, this uses GET. For event name "ready" and port 9000, the
                // query is "ReadyEventName=ready&port=9000".
                var (success, error) = JsonConvert.DeserializeObject<(bool, string)>(webClient.Get(requestUrl));
                if (!success)
                {
                    throw new GlassException("Could not connect to target. Message: " + error);
                }
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to connect to target. See inner exception for details.", httpException);
            }
        }

        public void RunMethod(Ipc.MethodIdentifier methodIdentifier)
        {
            try
            {
                var requestUrl = api.GlassRunMethod;
                // The identifier is converted to a MethodIdentifierDto and posted as the JSON
                // body. The reply uses the same success/error pair as RunProcess.
                var (success, error) = JsonConvert.DeserializeObject<(bool, string)>(webClient.Post(requestUrl, new Ipc.MethodIdentifierDto(methodIdentifier)));
                if (!success)
                {
                    throw new GlassException("Could not run method. Message: " + error);
                }
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to continue execution.", httpException);
            }
        }

        public void DebuggerContinue()
        {
            try
            {
                var requestUrl = api.GlassDebuggerContinue;
                // The body is discarded. The call still blocks until the server answers, or until
                // WebClient's timeout expires.
                var _ = webClient.Get(requestUrl);
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to continue execution.", httpException);
            }
        }

        public DebuggerState DebuggerGetState()
        {
            try
            {
                var requestUrl = api.GlassDebuggerGetState;
                // The reply is deserialized straight into DebuggerState, not into a success/error
                // pair.
                return JsonConvert.DeserializeObject<DebuggerState>(webClient.Get(requestUrl));
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not retreive debugger state.", httpException);
            }
        }

        public BreakLocation DebuggerStepInto()
        {
            try
            {
                var requestUrl = api.GlassDebuggerStepInto;
                // The reply is a three-item tuple. Only the third item is returned, and the flag
                // and message are dropped without being checked.
                var (_, _, breakLocation) = JsonConvert.DeserializeObject<(bool, string, BreakLocation)>(webClient.Get(requestUrl));
                return breakLocation;
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to step into.", httpException);
            }
        }

        public void DebuggerWaitForBreak()
        {
            try
            {
                var requestUrl = api.GlassWaitForBreak;
                // Like the other wait calls, this blocks the calling thread until the server's
                // reply arrives.
                var _ = webClient.Get(requestUrl);
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to wait for break. See inner exception for details.", httpException);
            }
        }

        public void DebuggerWaitForIdle()
        {
            try
            {
                var requestUrl = api.GlassWaitForIdle;
                var _ = webClient.Get(requestUrl);
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to wait for idle. See inner exception for details.", httpException);
            }
        }

        public string DebuggerWaitForMethodRunResult()
        {
            try
            {
                var requestUrl = api.GlassWaitForMethodRunResult;
                // Returns the message item and ignores the boolean.
                var (_, message) = JsonConvert.DeserializeObject<(bool, string)>(webClient.Get(requestUrl));
                return message;
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to wait for idle. See inner exception for details.", httpException);
            }
        }

        public void SkipToIdle()
        {
            try
            {
                var requestUrl = api.GlassSkipToIdle;
                var _ = webClient.Get(requestUrl);
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass skip to idle. See inner exception for details.", httpException);
            }
        }

        public void LoadSolvaVex(string solutionPath)
        {
            try
            {
                var requestUrl = string.Format(api.LoadSolvaVex, Escape(solutionPath));
                // Uses GET, with the solution path escaped into the query.
                var (success, error) = JsonConvert.DeserializeObject<(bool, string)>(webClient.Get(requestUrl));
                if (!success)
                {
                    // The doubled braces are literal braces, so error "x" gives "Could not load
                    // SolvaVex into glass: { x }".
                    throw new GlassException($"Could not load SolvaVex into glass: {{ {error} }}");
                }
            }
            catch (HttpRequestException httpException)
            {
                throw new GlassClientRequestFailedException("Could not request glass to load SolvaVex. See inner exception for details.", httpException);
            }
        }

        public void Dispose()
        {
            webClient.Dispose();
        }

        private class Api
        {
            public Api(int serverPort)
            {
                var baseApiUrl = $"http://localhost:{serverPort}/ozcodeapi/";

                // solvavex endpoints deal with sessions and states, while glass endpoints drive
                // the launched process and debugger.
                var solvavexRoot = baseApiUrl + "solvavex/";
                var glassRoot = baseApiUrl + "glass/";

                GetSession = solvavexRoot + "Session";
                GetStateOnSteppedIn = solvavexRoot + "GetStateOnSteppedIn?methodIdentifier={0}&line={1}&column={2}";
                GetStateOnChangedIteration = solvavexRoot + "GetStateOnChangedIteration?predictPartId={0}&newIterationIndex={1}";
                ResetSession = solvavexRoot + "ResetDebugSession?sessionId=" + Guid.Empty;

                LoadSolvaVex = glassRoot + "LoadSolvaVex?solutionPath={0}";
                GlassRunProcess = glassRoot + "RunProcess?debugEngine={0}&executablePath={1}&arguments={2}";
                GlassDebuggerContinue = glassRoot + "DebuggerContinue";
                GlassDebuggerStepInto = glassRoot + "DebuggerStepInto";
                GlassDebuggerGetState = glassRoot + "DebuggerGetState";
                GlassConnectToTarget = glassRoot + "ConnectToTarget?ReadyEventName={0}&port={1}";
                GlassRunMethod = glassRoot + "RunMethod";
                GlassWaitForBreak = glassRoot + "WaitForBreak";
                GlassWaitForIdle = glassRoot + "WaitForIdle";
                GlassWaitForMethodRunResult = glassRoot + "WaitForMethodRunResult";
                GlassSkipToIdle = glassRoot + "SkipToIdle";
            }

            public string LoadSolvaVex { get; }
            public string GetSession { get; }
            public string GetStateOnSteppedIn { get; }
            public string GetStateOnChangedIteration { get; }
            public string ResetSession { get; }

            public string GlassRunProcess { get; }
            public string GlassDebuggerContinue { get; }
            public string GlassDebuggerStepInto { get; }
            public string GlassDebuggerGetState { get; }
            public string GlassConnectToTarget { get; }
            public string GlassRunMethod { get; }
            public string GlassWaitForBreak { get; set; }
            public string GlassWaitForIdle { get; }
            public string GlassWaitForMethodRunResult { get; }
            public string GlassSkipToIdle { get; }
        }
    }

    /// <summary>
    /// Raised by GetSession when the reply parses but lacks snapshots, an initial state or debugged
    /// methods.
    /// </summary>
    [Serializable]
    public class GlassClientConversionException : Exception
    {
        public GlassClientConversionException(string message) : base(message)
        {
        }
        public GlassClientConversionException(string message, Exception inner) : base(message, inner)
        {
        }
        protected GlassClientConversionException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Wraps a transport failure from any GlassClient request, keeping the HttpRequestException as
    /// the inner exception.
    /// </summary>
    [Serializable]
    public class GlassClientRequestFailedException : Exception
    {
        public GlassClientRequestFailedException(string message) : base(message)
        {
        }
        public GlassClientRequestFailedException(string message, Exception inner) : base(message, inner)
        {
        }
        protected GlassClientRequestFailedException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Raised when a reply's success flag is false, with the server's message appended to the text.
    /// </summary>
    [Serializable]
    public class GlassException : Exception
    {
        public GlassException(string message) : base(message)
        {
        }
        public GlassException(string message, Exception inner) : base(message, inner)
        {
        }
        protected GlassException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
        {
        }
    }
}
