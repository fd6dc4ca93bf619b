using System;
using System.Net;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	/// <summary>
	/// Provides information about the progress of uploading the data of one file, block by block.
	/// </summary>
	public class DataUploadProgressChangedEventArgs : EventArgs
	{
		public string Message { get; set; }

		public long ToUpload { get; set; }

		public long Uploaded { get; set; }

		public HttpStatusCode LastUploadStatusCode { get; set; }

		public string LastUploadReasonPhrase { get; set; }
	}
}
