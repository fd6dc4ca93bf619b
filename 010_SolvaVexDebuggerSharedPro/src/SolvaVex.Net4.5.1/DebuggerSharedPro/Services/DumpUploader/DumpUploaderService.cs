/*
 * Queues snapshot dumps for upload to the cloud debugger server and uploads them one after another
 * on a background thread. UploadDump writes a metadata file beside the dump. AddToUploadsPool then
 * either diffs the dump against the last signature kept for the same process name, when the server
 * still has that base dump, or writes a new signature; either way it zips the PDBs with the dump
 * or delta into the pool folder and enqueues a FileUploader. Start launches the consumer thread
 * and re-queues pool files that still have metadata. For each item the thread fetches an upload
 * URL, uploads, posts snapshot info, deletes the pooled files and reports through
 * UploadProgressChanged and UploadCompleted.
 */
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using DumpRsync;
	using Infrastructure;
	using Infrastructure.Common;
	using Infrastructure.Common.Extensions;
	using Infrastructure.ExtensionMethods;

	[Export(typeof(IDumpUploaderService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class DumpUploaderService : IDumpUploaderService, IStartable, IDisposable
	{
		private FileUploader _currentUpload;
		private readonly DumpUploaderConfig _config;
		/// <summary>
		/// One token both stops the consuming loop and is handed to every FileUploader that is
		/// created.
		/// </summary>
		private readonly CancellationTokenSource _cancelSignal = new CancellationTokenSource();
		/// <summary>
		/// HandlePool and AddToUploadsPool add to this first-in, first-out queue;
		/// UploadThreadMethod is its only consumer.
		/// </summary>
		private readonly BlockingCollection<FileUploader> _filesQueue;
		/// <summary>
		/// Created in Start and set when the upload thread exits, so Dispose can wait for it. It
		/// stays null if Start never ran.
		/// </summary>
		private ManualResetEvent _uploadThreadExitWaiter;

		public DumpUploaderService()
		{
			_config = new DumpUploaderConfig();

			if (!Directory.Exists(PoolFolder))
			{
				Directory.CreateDirectory(PoolFolder);
			}

			if (!Directory.Exists(SignatureFolder))
			{
				Directory.CreateDirectory(SignatureFolder);
			}

			_filesQueue = new BlockingCollection<FileUploader>(new ConcurrentQueue<FileUploader>());
		}

		private string SignatureFolder => Path.Combine(Consts.TempFolder, _config.SignatureFolder);

		private string PoolFolder => Path.Combine(Consts.TempFolder, _config.PoolFolder);

		public bool CanWaitForIdle => false;

		public event FileUploadProgressChangedEventHandler UploadProgressChanged;

		public event FileUploadCompletedEventHandler UploadCompleted;

		~DumpUploaderService()
		{
			Dispose(false);
		}

		/// <summary>
		/// The waiter must exist before the thread starts, because the thread's finally block sets
		/// it. Pool items added after the thread starts are picked up as soon as they arrive.
		/// </summary>
		public void Start()
		{
			_uploadThreadExitWaiter = new ManualResetEvent(false);
			var uploadThread = new Thread(UploadThreadMethod) {IsBackground = true, Name = "Dump Uploader thread"};
			uploadThread.Start();

			HandlePool();
		}

		/// <summary>
		/// CompleteAdding makes later Add calls throw InvalidOperationException. Cancel then ends
		/// GetConsumingEnumerable at once with OperationCanceledException rather than letting the
		/// queue drain.
		/// </summary>
		public void Cancel()
		{
			_filesQueue.CompleteAdding();
			_cancelSignal.Cancel();
		}

		/// <summary>
		/// Throws FileNotFoundException before anything is written. For C:\s\a.dmp the metadata
		/// goes to C:\s\a.dmp.metadata and is overwritten if it already exists.
		/// </summary>
		public async Task UploadDump(Guid sessionId, Guid snapshotId, string snapshotFullPath, string processName,
			string[] pdbPaths)
		{
			var dataFile = new FileInfo(snapshotFullPath);
			if (!dataFile.Exists)
			{
				throw new FileNotFoundException($"File '{snapshotFullPath}' not found");
			}

			var metaData = new SnapshotMetaData
			{
				Id = snapshotId.ToString(), SessionId = sessionId.ToString(),
				VersionID = Assembly.GetExecutingAssembly().GetName().Version.ToString(), ProcessName = processName,
				Pdbs = pdbPaths
			};

			var metaFile = new FileInfo($"{snapshotFullPath}.{_config.MetadataFileExtension}");
			using (var target = new FileStream(metaFile.FullName, FileMode.Create, FileAccess.Write))
			{
				await DataHandler.WriteMetadataFile(metaData, target);
			}

			await AddToUploadsPool(dataFile, metaFile);
		}


		public void Dispose()
		{
			Dispose(true);
		}

		private void HandlePool()
		{
			var filesInPool = Directory.GetFiles(PoolFolder).Where(f =>
				!f.EndsWith(_config.MetadataFileExtension, StringComparison.CurrentCultureIgnoreCase) &&
				!f.EndsWith(_config.UploadBlockInfoExtension, StringComparison.CurrentCultureIgnoreCase));

			foreach (var filePath in filesInPool)
			{
				var metaFilePath = $"{filePath}.{_config.MetadataFileExtension}";
				if (!File.Exists(metaFilePath))
				{
					continue;
				}

				if (FileUploader.TryCreate(filePath, _config.UploadBlockInfoExtension, _cancelSignal.Token, out var uploader))
				{
					_filesQueue.Add(uploader);
				}
			}
		}

		/// <summary>
		/// For process "app" and snapshot id "1234" the paths are Signatures\app.signature,
		/// Signatures\app.signature.metadata, Pool\1234.zip and Pool\1234.zip.metadata. Each
		/// process name therefore keeps only one base signature.
		/// </summary>
		private async Task AddToUploadsPool(FileInfo dataFile, FileInfo metaFile)
		{
			try
			{
				SnapshotMetaData metadata;
				using (var s = new FileStream(metaFile.FullName, FileMode.Open, FileAccess.Read))
				{
					metadata = await DataHandler.ReadMetadataFile(s);
				}

				if (metadata == null)
				{
					throw new DumpUploaderException($"Could not read metadata from {metaFile.Name}");
				}

				var signatureFile =
					new FileInfo(Path.Combine(SignatureFolder,
						$"{metadata.ProcessName}.{_config.SignatureFileExtension}"));
				var signatureMetaFile = new FileInfo($"{signatureFile.FullName}.{_config.MetadataFileExtension}");
				var targetZipFile = new FileInfo(Path.Combine(PoolFolder, $"{metadata.Id}.{_config.ZippedFileExtension}"));
				var targetMetaFile = new FileInfo($"{targetZipFile}.{_config.MetadataFileExtension}");

				if (await ShouldCreateDelta(signatureMetaFile, signatureFile))
				{
					await PrepareForUploadDeltaDump(dataFile, metaFile, signatureFile, signatureMetaFile, metadata,
						targetZipFile);
				}
				else
				{
					await PrepareForUploadNewDump(dataFile, metaFile, signatureFile, signatureMetaFile, targetZipFile,
						metadata);
				}

				// The original dump is removed. Its metadata, already rewritten with
				// SourceSnapshotId on the delta path, moves next to the zip so HandlePool can pair
				// them again after a restart. MoveTo throws if the target exists, and that error
				// is wrapped below.
				dataFile.Delete();
				metaFile.MoveTo(targetMetaFile.FullName);
				if (FileUploader.TryCreate(targetZipFile.FullName, _config.UploadBlockInfoExtension, _cancelSignal.Token,
					out var uploader))
				{
					_filesQueue.Add(uploader);
				}
			}
			catch (DumpUploaderException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new DumpUploaderException("Error occurred while adding file to uploads pool. See inner for details", e);
			}
		}

		/// <summary>
		/// Writes the delta of the dump against the saved signature to "&lt;dump&gt;.delta". It
		/// then records the base snapshot's Id as SourceSnapshotId in the dump's metadata and zips
		/// the PDBs with the delta. The signature itself is left untouched, so later dumps diff
		/// against the same base.
		/// </summary>
		private async Task PrepareForUploadDeltaDump(FileInfo dataFile, FileInfo metaFile, FileInfo signatureFile,
			FileInfo signatureMetaFile, SnapshotMetaData metadata, FileInfo targetZipFile)
		{
			var deltaFile = new FileInfo($"{dataFile.FullName}.{_config.DeltaFileExtension}");

			using (var source = new FileStream(dataFile.FullName, FileMode.Open, FileAccess.Read))
			using (var signature = new FileStream(signatureFile.FullName, FileMode.Open, FileAccess.Read))
			using (var delta =
				new FileStream(deltaFile.FullName, FileMode.Create, FileAccess.ReadWrite))
			{
				await DataHandler.WriteDelta(source, signature, delta);
			}

			using (var source = new FileStream(signatureMetaFile.FullName, FileMode.Open, FileAccess.Read))
			using (var signature = new FileStream(metaFile.FullName, FileMode.Create, FileAccess.Write))
			{
				var signatureMeta = await DataHandler.ReadMetadataFile(source);
				metadata.SourceSnapshotId = signatureMeta.Id;
				await DataHandler.WriteMetadataFile(metadata, signature);
			}

			using (var source = new FileStream(targetZipFile.FullName, FileMode.Create, FileAccess.Write))
			{
				await DataHandler.WriteToArchive(metadata.Pdbs.Append(deltaFile.FullName), source);
			}

			deltaFile.Delete();
		}

		/// <summary>
		/// Replaces the process's signature with one computed from this dump. It copies the
		/// metadata beside the signature, so later deltas can name this snapshot as their parent,
		/// and then zips the PDBs with the full dump.
		/// </summary>
		private static async Task PrepareForUploadNewDump(FileInfo dataFile, FileInfo metaFile, FileInfo signatureFile,
			FileInfo signatureMetaFile, FileInfo targetZipFile, SnapshotMetaData metadata)
		{
			using (var source = new FileStream(dataFile.FullName, FileMode.Open, FileAccess.Read))
			using (var signature = new FileStream(signatureFile.FullName, FileMode.Create, FileAccess.Write))
			{
				await DataHandler.WriteSignature(source, signature);
			}

			metaFile.CopyTo(signatureMetaFile.FullName, true);

			using (var source = new FileStream(targetZipFile.FullName, FileMode.Create, FileAccess.Write))
			{
				await DataHandler.WriteToArchive(metadata.Pdbs.Append(dataFile.FullName), source);
			}
		}

		/// <summary>
		/// A null SourceSnapshotId, as on full dumps, formats as an empty parentDumpId. The request
		/// is sent with a null body.
		/// </summary>
		private async Task PostSnapshotInfo(SnapshotMetaData info)
		{
			try
			{
				await HttpHelper.HttpPost(
					$"{ServerConsts.GetCloudDebuggerServer()}/{_config.PostSnapshotInfoUrl}?sessionId={info.SessionId}&dumpId={info.Id}&parentDumpId={info.SourceSnapshotId}&dataProcessorVersion={info.VersionID}", null, true);
			}
			catch (Exception e)
			{
				throw new DumpUploaderException("Error occurred while snapshot info uploading. See inner for details", e);
			}
		}

		private async Task<SASUrl> GetUploadUrl(string fileName)
		{
			try
			{
				return await HttpHelper.HttpGet<SASUrl>($"{ServerConsts.GetCloudDebuggerServer()}/{_config.GetSnapshotUploadUrl}?filename={fileName}", true);
			}
			catch (Exception e)
			{
				throw new DumpUploaderException("Error occurred while upload url request. See inner for details", e);
			}
		}

		/// <summary>
		/// Returns false when there is no signature or the signature is empty. Otherwise it asks
		/// the server whether "&lt;base id&gt;.zip" exists. If it does not, both signature files
		/// are deleted so this dump is sent in full and becomes the new base. Any failure,
		/// including a missing signature metadata file, ends the whole add with an exception
		/// instead of falling back to a full dump.
		/// </summary>
		private async Task<bool> ShouldCreateDelta(FileInfo signatureMetaFile, FileInfo signatureFile)
		{
			if (!signatureFile.Exists || signatureFile.Length == 0)
			{
				return false;
			}

			SnapshotMetaData metadata;
			using (var signatureMeta = new FileStream(signatureMetaFile.FullName, FileMode.Open, FileAccess.Read))
			{
				metadata = await DataHandler.ReadMetadataFile(signatureMeta);
			}

			var dumpFileName = $"{metadata.Id}.{_config.ZippedFileExtension}";

			try
			{
				var existsInBlob =
					await HttpHelper.HttpGet<bool>($"{ServerConsts.GetCloudDebuggerServer()}/{_config.UploadedDumpExistsUrl}?filename={dumpFileName}", true);
				if (!existsInBlob)
				{
					signatureFile.Delete();
					signatureMetaFile.Delete();
				}

				return existsInBlob;
			}
			catch (Exception e)
			{
				throw new DumpUploaderException("Error occurred while upload url request. See inner for details", e);
			}
		}

		/// <summary>
		/// A failed upload only raises UploadCompleted with Success false; the zip and its metadata
		/// stay in the pool for HandlePool on the next Start. A successful upload posts the
		/// snapshot info, deletes both files and then reports success. Exceptions are reported as a
		/// failed completion carrying the exception message.
		/// </summary>
		private async Task UploaderUploadCompleted(FileUploader uploader, FileUploadResult e)
		{
			try
			{
				if (!e.Success)
				{
					RaiseUploadCompleted(e, uploader, false);
					return;
				}

				var dataFile = new FileInfo(uploader.FullFilePath);
				var metaFile = new FileInfo($"{uploader.FullFilePath}.{_config.MetadataFileExtension}");
				
				UploadProgressChanged?.Invoke(this, new FileUploadProgressChangedEventArgs
				{
					FileName = uploader.FullFilePath, Message = "Upload completed. Sending file info to server...",
					ToUpload = uploader.TotalToUpload, Uploaded = uploader.TotalUploaded, LastUploadStatusCode = e.StatusCode,
					LastUploadReasonPhrase = e.ReasonPhrase
				});

				SnapshotMetaData meta;
				using (var s = new FileStream(metaFile.FullName, FileMode.Open, FileAccess.Read))
				{
					meta = await DataHandler.ReadMetadataFile(s);
				}

				// With no readable metadata the method returns without posting, deleting or
				// raising UploadCompleted, and the files stay in the pool.
				if (meta == null)
				{
					return;
				}

				await PostSnapshotInfo(meta);

				dataFile.Delete();
				metaFile.Delete();

				RaiseUploadCompleted(e, uploader, true);
			}
			catch (Exception exception)
			{
				UploadCompleted?.Invoke(this,
					new FileUploadCompletedEventArgs
					{
						FileName = uploader.FullFilePath, Message = exception.Message, ToUpload = uploader.TotalToUpload,
						Uploaded = uploader.TotalUploaded, Success = false
					});
			}
			finally
			{
				// This removes the handler that UploadThreadMethod attaches, so an uploader is
				// never left holding a reference to the service.
				uploader.UploadProgressChanged -= UploaderUploadProgressChanged;
			}
		}

		private void RaiseUploadCompleted(FileUploadResult e, FileUploader uploader, bool success)
		{
			UploadCompleted?.Invoke(this,
				new FileUploadCompletedEventArgs
				{
					FileName = uploader.FullFilePath, Message = e.Message, ToUpload = uploader.TotalToUpload,
					Uploaded = uploader.TotalUploaded, Success = success, StatusCode = e.StatusCode,
					ReasonPhrase = e.ReasonPhrase
				});
		}

		private void UploaderUploadProgressChanged(object sender, DataUploadProgressChangedEventArgs e)
		{
			var uploader = (FileUploader) sender;
			UploadProgressChanged?.Invoke(this, new FileUploadProgressChangedEventArgs
			{
				FileName = uploader.FullFilePath, Message = e.Message, ToUpload = e.ToUpload, Uploaded = e.Uploaded,
				LastUploadStatusCode = e.LastUploadStatusCode, LastUploadReasonPhrase = e.LastUploadReasonPhrase
			});
		}

		/// <summary>
		/// The method is async void on a plain thread with no synchronization context, so code
		/// after the first await runs on thread-pool threads. Items are still handled strictly one
		/// after another.
		/// </summary>
		private async void UploadThreadMethod()
		{
			try
			{
				// The enumeration blocks until an item arrives. It throws
				// OperationCanceledException when the token is cancelled, and that exception is
				// swallowed below.
				foreach (var fileUploader in _filesQueue.GetConsumingEnumerable(_cancelSignal.Token))
				{
					try
					{
						_currentUpload = fileUploader;

						var url = await GetUploadUrl(_currentUpload.FileName);

						// The handler is attached only after a URL is obtained. If GetUploadUrl
						// throws, the error is just logged and no UploadCompleted is raised for
						// that file.
						fileUploader.UploadProgressChanged += UploaderUploadProgressChanged;

						var result = await fileUploader.Upload(url.Url);
						await UploaderUploadCompleted(fileUploader, result);
					}
					catch (Exception e)
					{
						// A per-file failure is logged and the loop moves on to the next queued
						// uploader.
						Logger.SolvaVex.Error("DumpUploader thread error", e);
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				_uploadThreadExitWaiter.Set();
			}
		}

		/// <summary>
		/// Cancels the token, blocks until the upload thread signals its exit, then disposes the
		/// waiter and the queue. A second call sees the closed handle and skips the wait.
		/// SuppressFinalize runs only on the public Dispose path.
		/// </summary>
		private void Dispose(bool disposed)
		{
			_cancelSignal.Cancel();
			if (_uploadThreadExitWaiter != null && !_uploadThreadExitWaiter.SafeWaitHandle.IsClosed)
			{
				_uploadThreadExitWaiter.WaitOne();
				_uploadThreadExitWaiter.Dispose();
			}

			try
			{
				_filesQueue.Dispose();
			}
			catch (ObjectDisposedException)
			{
				// No exception on calling Dispose more than once
			}


			if (disposed)
			{
				GC.SuppressFinalize(this);
			}
		}
	}
}
