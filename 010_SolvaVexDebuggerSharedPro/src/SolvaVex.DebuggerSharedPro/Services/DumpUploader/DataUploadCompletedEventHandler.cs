/*
 * Handler signature for a completed data upload that carries a FileUploadResult.
 */
namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
    public delegate void DataUploadCompletedEventHandler(object sender, FileUploadResult e);
}
