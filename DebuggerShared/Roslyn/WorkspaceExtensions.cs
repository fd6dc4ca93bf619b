using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class WorkspaceExtensions
    {
        /// <summary>The document of the workspace's solution that holds the file, or null.</summary>
        public static Document GetDocument(this Workspace workspace, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            string fullPath = Path.GetFullPath(filePath);
            return workspace.CurrentSolution.Projects.SelectMany(p => p.Documents)
                .FirstOrDefault(d => d.FilePath != null && string.Equals(Path.GetFullPath(d.FilePath), fullPath, StringComparison.OrdinalIgnoreCase));
        }
    }
}
