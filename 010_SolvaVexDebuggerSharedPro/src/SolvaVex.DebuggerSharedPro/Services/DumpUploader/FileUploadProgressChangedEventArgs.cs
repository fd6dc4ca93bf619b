using System.Net;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	/// <summary>
	/// Provides information about the progress of a file upload operation.
	/// </summary>
	public class FileUploadProgressChangedEventArgs : FileUploadProgressEventArgs
	{
		/// <summary>
		/// The total bytes to upload to the server.
		/// </summary>
		public long ToUpload { get; set; }

		/// <summary>
		/// Http status code of the last uploaded block.
		/// </summary>
		public HttpStatusCode LastUploadStatusCode { get; set; }

		/// <summary>
		/// Http reason phrase of the last uploaded block.
		/// </summary>
		public string LastUploadReasonPhrase { get; set; }
	}
}
