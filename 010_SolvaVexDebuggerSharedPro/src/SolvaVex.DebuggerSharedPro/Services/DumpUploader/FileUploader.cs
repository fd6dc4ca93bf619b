using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	/// <summary>
	/// Uploads one file of the uploads pool to a shared-access blob address, block by block (Put Block, then
	/// Put Block List). The blocks already sent are counted in a block info file beside the file, so an upload
	/// cut off (Visual Studio closed) goes on from there when the pool is handled again.
	/// </summary>
	public class FileUploader
	{
		private const int BlockSize = 4 * 1024 * 1024;
		private static readonly HttpClient Client = new HttpClient {Timeout = TimeSpan.FromMinutes(10)};
		private readonly string _blockInfoFilePath;
		private readonly CancellationToken _cancellationToken;

		private FileUploader(string fullFilePath, string blockInfoFilePath, CancellationToken cancellationToken)
		{
			FullFilePath = fullFilePath;
			_blockInfoFilePath = blockInfoFilePath;
			_cancellationToken = cancellationToken;
			TotalToUpload = new FileInfo(fullFilePath).Length;
		}

		public event DataUploadProgressChangedEventHandler UploadProgressChanged;

		public string FullFilePath { get; }

		public string FileName => Path.GetFileName(FullFilePath);

		public long TotalToUpload { get; }

		public long TotalUploaded { get; private set; }

		public static bool TryCreate(string filePath, string blockInfoExtension, CancellationToken cancellationToken,
			out FileUploader uploader)
		{
			uploader = null;
			if (!File.Exists(filePath))
			{
				return false;
			}

			uploader = new FileUploader(filePath, $"{filePath}.{blockInfoExtension}", cancellationToken);
			return true;
		}

		public async Task<FileUploadResult> Upload(string url)
		{
			var separator = url.Contains("?") ? "&" : "?";
			var blockCount = (int) ((TotalToUpload + BlockSize - 1) / BlockSize);
			var blockIds = Enumerable.Range(0, blockCount)
				.Select(i => Convert.ToBase64String(Encoding.UTF8.GetBytes($"block-{i:D6}"))).ToList();
			var sentBlocks = ReadSentBlockCount();
			TotalUploaded = Math.Min(TotalToUpload, (long) sentBlocks * BlockSize);

			HttpResponseMessage response = null;
			using (var file = new FileStream(FullFilePath, FileMode.Open, FileAccess.Read))
			{
				file.Position = TotalUploaded;
				var buffer = new byte[BlockSize];
				for (var i = sentBlocks; i < blockCount; i++)
				{
					_cancellationToken.ThrowIfCancellationRequested();
					var length = await file.ReadAsync(buffer, 0, BlockSize, _cancellationToken).ConfigureAwait(false);
					var content = new ByteArrayContent(buffer, 0, length);
					response = await Client.PutAsync($"{url}{separator}comp=block&blockid={Uri.EscapeDataString(blockIds[i])}",
						content, _cancellationToken).ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						return Failed(response, $"Uploading block {i + 1} of {blockCount} failed");
					}

					TotalUploaded += length;
					File.WriteAllText(_blockInfoFilePath, (i + 1).ToString());
					RaiseProgress(response, $"Uploaded block {i + 1} of {blockCount}");
				}
			}

			var blockList = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><BlockList>");
			blockIds.ForEach(id => blockList.Append($"<Latest>{id}</Latest>"));
			blockList.Append("</BlockList>");
			response = await Client.PutAsync($"{url}{separator}comp=blocklist",
				new StringContent(blockList.ToString(), Encoding.UTF8, "application/xml"), _cancellationToken).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				return Failed(response, "Committing the uploaded blocks failed");
			}

			File.Delete(_blockInfoFilePath);
			return new FileUploadResult
			{
				Success = true, Message = "Upload completed", StatusCode = response.StatusCode,
				ReasonPhrase = response.ReasonPhrase
			};
		}

		private int ReadSentBlockCount()
		{
			return File.Exists(_blockInfoFilePath) && int.TryParse(File.ReadAllText(_blockInfoFilePath), out var count) ? count : 0;
		}

		private void RaiseProgress(HttpResponseMessage response, string message)
		{
			UploadProgressChanged?.Invoke(this, new DataUploadProgressChangedEventArgs
			{
				Message = message, ToUpload = TotalToUpload, Uploaded = TotalUploaded,
				LastUploadStatusCode = response.StatusCode, LastUploadReasonPhrase = response.ReasonPhrase
			});
		}

		private FileUploadResult Failed(HttpResponseMessage response, string message)
		{
			RaiseProgress(response, message);
			return new FileUploadResult
			{
				Success = false, Message = message, StatusCode = response.StatusCode, ReasonPhrase = response.ReasonPhrase
			};
		}
	}
}
