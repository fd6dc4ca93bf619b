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
