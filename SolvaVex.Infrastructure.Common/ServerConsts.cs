using System;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// Addresses of the cloud debugger service. The address is a setting (the environment variable named by
    /// <see cref="CloudDebuggerServerSetting"/>), so a run points it at the server it means, on this machine or not.
    /// </summary>
    public static class ServerConsts
    {
        public const string CloudDebuggerServerSetting = "SOLVAVEX_CLOUD_DEBUGGER_SERVER";

        public const string CloudSessionBrowserServerSetting = "SOLVAVEX_CLOUD_SESSION_BROWSER_SERVER";

        /// <summary>The web page that shows a shared session: the setting <see cref="CloudSessionBrowserServerSetting"/>,
        /// else the cloud debugger server itself.</summary>
        public static string CloudSessionBrowserServer
        {
            get
            {
                var server = Environment.GetEnvironmentVariable(CloudSessionBrowserServerSetting);
                return string.IsNullOrEmpty(server) ? GetCloudDebuggerServer() : server.TrimEnd('/');
            }
        }

        public static string GetCloudDebuggerServer()
        {
            var server = Environment.GetEnvironmentVariable(CloudDebuggerServerSetting);
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException($"The cloud debugger server address is not set ({CloudDebuggerServerSetting}).");
            }

            return server.TrimEnd('/');
        }
    }
}
