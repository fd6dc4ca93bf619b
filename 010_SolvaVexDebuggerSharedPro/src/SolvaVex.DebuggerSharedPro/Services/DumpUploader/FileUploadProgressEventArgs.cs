using System;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	/// <summary>
	/// Provides information about a file upload operation.
	/// </summary>
	public class FileUploadProgressEventArgs : EventArgs
	{
		/// <summary>
		/// The full path of the uploaded file.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// A message describing the state of the upload.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// The bytes uploaded to the server so far.
		/// </summary>
		public long Uploaded { get; set; }
	}
}
