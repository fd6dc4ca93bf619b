/*
 * Handler signature for data upload progress, carrying the progress details.
 */
namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
    public delegate void DataUploadProgressChangedEventHandler(object sender, DataUploadProgressChangedEventArgs e);
}
