using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SolvaVex.DebuggerSharedPro.Services.DumpUploader;
using SolvaVex.Infrastructure.Common;
using Xunit;

namespace SolvaVex.Tests.Share
{
    [CollectionDefinition(nameof(DumpUploaderServiceTests), DisableParallelization = true)]
    [Collection(nameof(DumpUploaderServiceTests))]
    public class DumpUploaderServiceTests : IDisposable
    {
        private const int SignatureBlockSize = 2048;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dumps-" + Guid.NewGuid().ToString("N"));
        private readonly string _processName = "process-" + Guid.NewGuid().ToString("N");
        private readonly BlockingCollection<FileUploadCompletedEventArgs> _completed = new BlockingCollection<FileUploadCompletedEventArgs>();
        private readonly ConcurrentQueue<FileUploadProgressChangedEventArgs> _progress = new ConcurrentQueue<FileUploadProgressChangedEventArgs>();
        private readonly CloudDebuggerTestServer _server = new CloudDebuggerTestServer();
        private readonly DumpUploaderService _service;

        public DumpUploaderServiceTests()
        {
            Directory.CreateDirectory(_folder);
            var pool = Path.Combine(Consts.TempFolder, DumpUploaderConfig.Default.PoolFolder);
            if (Directory.Exists(pool))
            {
                Directory.Delete(pool, true); // what earlier runs left to upload would go to this server too
            }

            _service = new DumpUploaderService();
            _service.UploadProgressChanged += (sender, e) => _progress.Enqueue(e);
            _service.UploadCompleted += (sender, e) => _completed.Add(e);
            _service.Start();
        }

        public void Dispose()
        {
            _service.Dispose();
            _server.Dispose();
            Directory.Delete(_folder, true);
            var signatures = Path.Combine(Consts.TempFolder, DumpUploaderConfig.Default.SignatureFolder);
            foreach (var file in Directory.GetFiles(signatures, _processName + ".*"))
            {
                File.Delete(file);
            }
        }

        private string WriteFile(string name, byte[] content)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        private FileUploadCompletedEventArgs Upload(Guid sessionId, Guid dumpId, string dumpPath, string pdbPath)
        {
            _service.UploadDump(sessionId, dumpId, dumpPath, _processName, new[] {pdbPath}).Wait();
            Assert.True(_completed.TryTake(out var completed, TimeSpan.FromSeconds(60)), "the upload did not complete");
            return completed;
        }

        private static ZipArchive OpenZip(byte[] blob) => new ZipArchive(new MemoryStream(blob), ZipArchiveMode.Read);

        private static byte[] Read(ZipArchive zip, string name)
        {
            using (var stream = zip.GetEntry(name).Open())
            {
                var content = new MemoryStream();
                stream.CopyTo(content);
                return content.ToArray();
            }
        }

        // What the server does with a delta: copy the blocks of the dump it was computed against, insert the literal data.
        private static byte[] ApplyDelta(byte[] delta, byte[] basis)
        {
            var result = new MemoryStream();
            var reader = new BinaryReader(new MemoryStream(delta));
            while (reader.BaseStream.Position < delta.Length)
            {
                if (reader.ReadByte() == 1)
                {
                    result.Write(basis, reader.ReadInt32() * SignatureBlockSize, SignatureBlockSize);
                }
                else
                {
                    var data = reader.ReadBytes(reader.ReadInt32());
                    result.Write(data, 0, data.Length);
                }
            }

            return result.ToArray();
        }

        [Fact]
        public void UploadsAZipOfTheDumpAndThenADeltaAgainstIt()
        {
            var random = new Random(17);
            var dump = new byte[300 * 1024];
            random.NextBytes(dump);
            var pdb = WriteFile("app.pdb", new byte[] {1, 2, 3});
            var sessionId = Guid.NewGuid();
            var firstId = Guid.NewGuid();

            var first = Upload(sessionId, firstId, WriteFile("first.dmp", dump), pdb);

            Assert.True(first.Success, first.Message);
            Assert.Equal($"{firstId}.zip", Path.GetFileName(first.FileName));
            Assert.Equal(first.ToUpload, first.Uploaded);
            Assert.Contains(_progress, p => p.FileName == first.FileName && p.Uploaded == p.ToUpload && p.LastUploadStatusCode == HttpStatusCode.Created);
            using (var zip = OpenZip(_server.Blobs[$"{firstId}.zip"]))
            {
                Assert.Equal(new[] {"app.pdb", "first.dmp"}, zip.Entries.Select(e => e.Name).OrderBy(n => n));
                Assert.Equal(dump, Read(zip, "first.dmp"));
            }

            Assert.True(_server.SnapshotInfos.TryDequeue(out var info));
            Assert.Equal(sessionId.ToString(), info["sessionId"]);
            Assert.Equal(firstId.ToString(), info["dumpId"]);
            Assert.True(string.IsNullOrEmpty(info["parentDumpId"]));

            // the next dump of the process differs in a few places: only those bytes travel
            var next = dump.Take(100 * 1024).Concat(new byte[] {9, 9, 9}).Concat(dump.Skip(100 * 1024 + 1)).ToArray();
            next[250 * 1024] ^= 0xff;
            var nextId = Guid.NewGuid();

            var second = Upload(sessionId, nextId, WriteFile("next.dmp", next), pdb);

            Assert.True(second.Success, second.Message);
            using (var zip = OpenZip(_server.Blobs[$"{nextId}.zip"]))
            {
                Assert.Equal(new[] {"app.pdb", "next.dmp.delta"}, zip.Entries.Select(e => e.Name).OrderBy(n => n));
                var delta = Read(zip, "next.dmp.delta");
                Assert.True(delta.Length < next.Length / 10, $"a delta of {delta.Length} bytes");
                Assert.Equal(next, ApplyDelta(delta, dump));
            }

            Assert.True(_server.SnapshotInfos.TryDequeue(out info));
            Assert.Equal(nextId.ToString(), info["dumpId"]);
            Assert.Equal(firstId.ToString(), info["parentDumpId"]);
            Assert.Empty(Directory.GetFiles(Path.Combine(Consts.TempFolder, DumpUploaderConfig.Default.PoolFolder)));
        }

        [Fact]
        public void ADumpGoesWholeWhenTheServerNoLongerHoldsTheDumpItsSignatureWasTakenFrom()
        {
            var dump = new byte[64 * 1024];
            new Random(3).NextBytes(dump);
            var pdb = WriteFile("b.pdb", new byte[10]);
            var firstId = Guid.NewGuid();
            Assert.True(Upload(Guid.NewGuid(), firstId, WriteFile("b1.dmp", dump), pdb).Success);
            _server.Blobs.TryRemove($"{firstId}.zip", out _);
            var nextId = Guid.NewGuid();

            var next = Upload(Guid.NewGuid(), nextId, WriteFile("b2.dmp", dump), pdb);

            Assert.True(next.Success, next.Message);
            using (var zip = OpenZip(_server.Blobs[$"{nextId}.zip"]))
            {
                Assert.Equal(dump, Read(zip, "b2.dmp"));
            }

            Assert.True(string.IsNullOrEmpty(_server.SnapshotInfos.Last()["parentDumpId"]));
        }

        [Fact]
        public void ADumpGoesWholeWhenItsProcessSignatureIsEmpty()
        {
            var dump = new byte[64 * 1024];
            new Random(4).NextBytes(dump);
            var pdb = WriteFile("c.pdb", new byte[10]);
            Assert.True(Upload(Guid.NewGuid(), Guid.NewGuid(), WriteFile("c1.dmp", dump), pdb).Success);
            var signature = Path.Combine(Consts.TempFolder, DumpUploaderConfig.Default.SignatureFolder, _processName + "." + DumpUploaderConfig.Default.SignatureFileExtension);
            File.WriteAllBytes(signature, new byte[0]); // its metadata file stays beside it
            var nextId = Guid.NewGuid();

            var next = Upload(Guid.NewGuid(), nextId, WriteFile("c2.dmp", dump), pdb);

            Assert.True(next.Success, next.Message);
            using (var zip = OpenZip(_server.Blobs[$"{nextId}.zip"]))
            {
                Assert.Equal(dump, Read(zip, "c2.dmp"));
            }
        }

        [Fact]
        public void AFailedUploadIsReportedWithTheServersAnswerAndStaysInThePool()
        {
            _server.BlockStatus = HttpStatusCode.ServiceUnavailable;
            var dumpId = Guid.NewGuid();

            var completed = Upload(Guid.NewGuid(), dumpId, WriteFile("a.dmp", new byte[5000]), WriteFile("a.pdb", new byte[10]));

            Assert.False(completed.Success);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, completed.StatusCode);
            Assert.Equal("Server Busy", completed.ReasonPhrase);
            Assert.Equal(0, completed.Uploaded);
            Assert.Empty(_server.SnapshotInfos);
            var pool = Path.Combine(Consts.TempFolder, DumpUploaderConfig.Default.PoolFolder);
            Assert.True(File.Exists(Path.Combine(pool, $"{dumpId}.zip")));
            Assert.True(File.Exists(Path.Combine(pool, $"{dumpId}.zip.metadata")));
        }
    }
}
