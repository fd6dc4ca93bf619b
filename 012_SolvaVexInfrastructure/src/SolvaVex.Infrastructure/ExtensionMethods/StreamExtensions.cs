/*
 * Writes a string to a stream as UTF-8 bytes, and reads a stream from its current position to its
 * end as UTF-8 text.
 */
using System.IO;
using System.Text;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class StreamExtensions
    {
        public static void WriteString(this Stream stream, string str)
        {
            var bytesToWrite = Encoding.UTF8.GetBytes(str);
            stream.Write(bytesToWrite, 0, bytesToWrite.Length);
        }

        public static string ReadString(this Stream stream)
        {
            var value = "";
            var head = new byte[1024];
            // One stateful decoder spans all 1024-byte reads, so a multi-byte character split
            // across two chunks still decodes correctly.
            var decoder = Encoding.UTF8.GetDecoder();
            int readBytesCount;
            while ((readBytesCount = stream.Read(head, 0, head.Length)) != 0)
            {
                var chars = new char[decoder.GetCharCount(head, 0, readBytesCount)];
                decoder.GetChars(head, 0, readBytesCount, chars, 0);
                value += new string(chars);
            }
            return value;
        }
    }
}
