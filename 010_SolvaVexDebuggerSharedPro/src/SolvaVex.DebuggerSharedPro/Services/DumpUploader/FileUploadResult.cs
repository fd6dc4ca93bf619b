using System;
using System.Net;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	/// <summary>
	/// The outcome of uploading a file: the last http answer and whether all of the file reached the server.
	/// </summary>
	public class FileUploadResult : EventArgs
	{
		public bool Success { get; set; }

		public string Message { get; set; }

		public HttpStatusCode StatusCode { get; set; }

		public string ReasonPhrase { get; set; }
	}
}
