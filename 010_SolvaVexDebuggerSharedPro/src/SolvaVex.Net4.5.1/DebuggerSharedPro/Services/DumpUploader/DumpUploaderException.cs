/*
 * Signals dump uploader failures. The service rethrows these unchanged and wraps other exceptions
 * as the inner exception.
 */
namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	using System;

	public class DumpUploaderException : Exception
	{
		public DumpUploaderException(string message) : base(message)
		{
		}

		public DumpUploaderException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
