/*
 * Formats IL offsets as labels and instruction bytes as space-separated lowercase hex, optionally
 * padded to a fixed width so following text lines up.
 */
namespace Ilrun
{
    using System.Globalization;
    using Microsoft.MetadataReader;

    internal static class ILDasmUtil
    {
        public static readonly int StandardMaxCodeSize = 10;

        /// <summary>
        /// Each byte prints as two hex digits plus a space, so 10 bytes fill 3 * 10 = 30
        /// characters.
        /// </summary>
        public static readonly int StandardMaxCodeCharacters
            = 3
            * StandardMaxCodeSize;

        public static string GetILOffsetString(int offset)
        {
            return string.Format(CultureInfo.InvariantCulture, "IL_{0:x4}", offset);
        }

        public static string FormatCodeBytes(byte[] codeBytes, bool includePadding)
        {
            if (codeBytes == null)
            {
                return string.Empty;
            }
            else
            {
                var sb = StringBuilderPool.Get();

                foreach (var b in codeBytes)
                {
                    sb.AppendFormat("{0:x2} ", b);
                }

                if (includePadding)
                {
                    // Pads to 30 characters: 4 bytes give length 12 and get 18 spaces, while more
                    // than 10 bytes already pass 30 and get none.
                    for (var i = StandardMaxCodeCharacters - sb.Length; i > 0; i--)
                    {
                        sb.Append(' ');
                    }
                }

                // The text is copied out before the builder is returned to the pool.
                var result = sb.ToString();
                StringBuilderPool.Release(ref sb);
                return result;
            }
        }
    }
}
