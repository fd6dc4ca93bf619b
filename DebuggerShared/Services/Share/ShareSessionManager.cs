using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolvaVex.CloudDebugger.Protocol;

namespace DebuggerShared.Services.Share
{
    /// <summary>
    /// The sessions shared to the cloud debugger server from this Visual Studio: a new snapshot goes into a new session or
    /// into the last one. A session whose sharing failed is forgotten again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShareSessionManager
    {
        private readonly List<OzDebuggingSession> _sessions = new List<OzDebuggingSession>();

        public bool IsDebuggingSessionExists => _sessions.Count > 0;

        public OzDebuggingSession LastSession => IsDebuggingSessionExists ? _sessions[_sessions.Count - 1] : null;

        /// <summary>A new session (a new id) holding <paramref name="firstSnapshot"/>; it becomes the last session.</summary>
        public OzDebuggingSession CreateSession(OzSnapshot firstSnapshot)
        {
            var session = new OzDebuggingSession
            {
                Id = Guid.NewGuid(),
                Snapshots = new List<OzSnapshot> { firstSnapshot }
            };
            _sessions.Add(session);
            return session;
        }

        public void DeleteLastSession()
        {
            if (IsDebuggingSessionExists)
            {
                _sessions.RemoveAt(_sessions.Count - 1);
            }
        }
    }
}
