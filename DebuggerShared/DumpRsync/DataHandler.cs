using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DumpRsync
{
    /// <summary>
    /// Writes what a dump upload is made of: the snapshot's metadata file, an rsync-style signature of a dump
    /// (a weak rolling checksum and an MD5 per block), the delta of a new dump against such a signature
    /// (copies of known blocks and the literal bytes between them), and the zip that is uploaded.
    /// </summary>
    public static class DataHandler
    {
        private const int BlockSize = 2048;
        private const int StrongHashLength = 16;
        private const int MaxLiteralLength = 64 * 1024;
        private const byte CopyCommand = 1;
        private const byte DataCommand = 2;

        public static async Task WriteMetadataFile(SnapshotMetaData metaData, Stream target)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(metaData, Formatting.Indented));
            await target.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        public static async Task<SnapshotMetaData> ReadMetadataFile(Stream source)
        {
            using (var reader = new StreamReader(source, Encoding.UTF8, true, 4096, true))
            {
                return JsonConvert.DeserializeObject<SnapshotMetaData>(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
        }

        public static Task WriteSignature(Stream source, Stream signature)
        {
            return Task.Run(() =>
            {
                var writer = new BinaryWriter(signature);
                writer.Write(BlockSize);
                var block = new byte[BlockSize];
                using (var md5 = MD5.Create())
                {
                    int read;
                    while ((read = ReadFull(source, block, BlockSize)) > 0)
                    {
                        writer.Write(read);
                        writer.Write(WeakChecksum(block, read));
                        writer.Write(md5.ComputeHash(block, 0, read));
                    }
                }

                writer.Flush();
            });
        }

        public static Task WriteDelta(Stream source, Stream signature, Stream delta)
        {
            return Task.Run(() =>
            {
                var blocks = ReadSignature(signature, out var blockSize);
                var writer = new BinaryWriter(delta);
                var input = new BufferedStream(source, 1 << 16);
                var literal = new MemoryStream();
                var window = new byte[blockSize];
                var linear = new byte[blockSize];
                using (var md5 = MD5.Create())
                {
                    var length = ReadFull(input, window, blockSize);
                    var start = 0;
                    var weak = length == blockSize ? WeakChecksum(window, blockSize) : 0;
                    while (length == blockSize)
                    {
                        if (blocks.TryGetValue(weak, out var candidates))
                        {
                            Array.Copy(window, start, linear, 0, blockSize - start);
                            Array.Copy(window, 0, linear, blockSize - start, start);
                            var strong = md5.ComputeHash(linear);
                            var match = candidates.FirstOrDefault(c => c.Strong.SequenceEqual(strong));
                            if (match != null)
                            {
                                FlushLiteral(writer, literal);
                                writer.Write(CopyCommand);
                                writer.Write(match.Index);
                                length = ReadFull(input, window, blockSize);
                                start = 0;
                                weak = length == blockSize ? WeakChecksum(window, blockSize) : 0;
                                continue;
                            }
                        }

                        var outgoing = window[start];
                        literal.WriteByte(outgoing);
                        if (literal.Length >= MaxLiteralLength)
                        {
                            FlushLiteral(writer, literal);
                        }

                        var next = input.ReadByte();
                        if (next < 0)
                        {
                            literal.Write(window, (start + 1) % blockSize, blockSize - start - 1);
                            literal.Write(window, 0, start);
                            length = 0;
                            break;
                        }

                        window[start] = (byte) next;
                        start = (start + 1) % blockSize;
                        weak = RollChecksum(weak, outgoing, (byte) next, blockSize);
                    }

                    literal.Write(window, 0, length);
                    FlushLiteral(writer, literal);
                }

                writer.Flush();
            });
        }

        public static async Task WriteToArchive(IEnumerable<string> files, Stream target)
        {
            using (var archive = new ZipArchive(target, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    var entry = archive.CreateEntry(Path.GetFileName(file), CompressionLevel.Optimal);
                    using (var entryStream = entry.Open())
                    using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        await fileStream.CopyToAsync(entryStream).ConfigureAwait(false);
                    }
                }
            }
        }

        private static Dictionary<uint, List<SignatureBlock>> ReadSignature(Stream signature, out int blockSize)
        {
            var reader = new BinaryReader(signature);
            blockSize = reader.ReadInt32();
            var blocks = new Dictionary<uint, List<SignatureBlock>>();
            for (var index = 0; signature.Position < signature.Length; index++)
            {
                var length = reader.ReadInt32();
                var weak = reader.ReadUInt32();
                var strong = reader.ReadBytes(StrongHashLength);
                if (length != blockSize)
                {
                    continue; // a short last block is never matched: its bytes go as literal data
                }

                if (!blocks.TryGetValue(weak, out var list))
                {
                    blocks[weak] = list = new List<SignatureBlock>();
                }

                list.Add(new SignatureBlock {Index = index, Strong = strong});
            }

            return blocks;
        }

        private static void FlushLiteral(BinaryWriter writer, MemoryStream literal)
        {
            if (literal.Length == 0)
            {
                return;
            }

            writer.Write(DataCommand);
            writer.Write((int) literal.Length);
            writer.Write(literal.GetBuffer(), 0, (int) literal.Length);
            literal.SetLength(0);
        }

        private static uint WeakChecksum(byte[] data, int length)
        {
            int a = 0, b = 0;
            for (var i = 0; i < length; i++)
            {
                a += data[i];
                b += (length - i) * data[i];
            }

            return (uint) ((a & 0xffff) | ((b & 0xffff) << 16));
        }

        private static uint RollChecksum(uint weak, byte outgoing, byte incoming, int blockSize)
        {
            var a = (int) (weak & 0xffff);
            var b = (int) (weak >> 16);
            a = (a - outgoing + incoming) & 0xffff;
            b = (b - blockSize * outgoing + a) & 0xffff;
            return (uint) (a | (b << 16));
        }

        private static int ReadFull(Stream stream, byte[] buffer, int count)
        {
            var total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            return total;
        }

        private class SignatureBlock
        {
            public int Index { get; set; }

            public byte[] Strong { get; set; }
        }
    }
}
