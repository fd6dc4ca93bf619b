/*
 * Handler signature for a completed file upload, carrying the completion details.
 */
namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
    public delegate void FileUploadCompletedEventHandler(object sender, FileUploadCompletedEventArgs e);
}
