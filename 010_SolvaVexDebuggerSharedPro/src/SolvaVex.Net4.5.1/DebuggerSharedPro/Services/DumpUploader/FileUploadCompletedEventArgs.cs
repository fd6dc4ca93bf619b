using System.Net;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	/// <summary>
	/// Provides information about a file upload operation that has been completed.
	/// </summary>
	public class FileUploadCompletedEventArgs : FileUploadProgressEventArgs
	{
		/// <summary>
		/// The total bytes to upload to the server.
		/// </summary>
		public long ToUpload { get; set; }

		/// <summary>
		/// File upload http status code, if completed.
		/// </summary>
		public HttpStatusCode StatusCode { get; set; }

		/// <summary>
		/// File upload http reason phrase, if completed.
		/// </summary>
		public string ReasonPhrase { get; set; }

		/// <summary>
		/// Was operation completed successfully?
		/// </summary>
		public bool Success { get; set; }
	}
}
