/*
 * Handler signature for file upload progress, carrying the progress details.
 */
namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
    public delegate void FileUploadProgressChangedEventHandler(object sender, FileUploadProgressChangedEventArgs e);
}
