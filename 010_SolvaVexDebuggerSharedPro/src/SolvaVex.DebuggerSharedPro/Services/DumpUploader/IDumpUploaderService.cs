/*
 * Uploads a dump for a session and a snapshot, together with the process name and PDB paths.
 * Progress and completion are reported through events, and Cancel stops the upload.
 */
using System;
using System.Threading.Tasks;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
    public interface IDumpUploaderService
    {
        event FileUploadProgressChangedEventHandler UploadProgressChanged;

        event FileUploadCompletedEventHandler UploadCompleted;

        Task UploadDump(Guid sessionId, Guid snapshotId, string snapshotFullPath, string processName, string[] pdbPaths);

        void Cancel();
    }
}
