/*
 * Turns the text of SOS !DumpHeap output into values: ParseStat reads the -stat table into
 * DumpHeapInfo rows, and ParseMt reads object addresses from -short output. Both run multiline
 * regexes over the whole text, so each match starts at a line beginning with 8 to 16 lowercase hex
 * digits. Other lines, such as headers, are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DebuggerHost
{
    internal class DumpHeapInfo
    {
        public readonly long MtAddress;
        public readonly int Count;
        public readonly int TotalSize;
        public readonly string ClassName;

        public DumpHeapInfo(long mtAddress, int count, int totalSize, string className)
        {
            MtAddress = mtAddress;
            Count = count;
            TotalSize = totalSize;
            ClassName = className;
        }

        public override string ToString()
        {
            return $"MtAddress: {MtAddress}, Count: {Count}, TotalSize: {TotalSize}, ClassName: {ClassName}";
        }
    }

    internal static class DumpHeapOutputParser
    {
        private const string MtRegexpMatch =
            @"^\s*[\da-f]{8,16}    # Match MT address format (digits between 0..9 and letters a..f)";

        /// <summary>
        /// Joined with newlines because IgnorePatternWhitespace makes each # start a comment that
        /// runs to the end of the line; on a single line the first comment would swallow the
        /// remaining groups.
        /// </summary>
        private static readonly string StatRegexMatch = string.Join(Environment.NewLine,
            @"(?<mt>^\s*[\da-f]{8,16})    # Match MT address format (digits between 0..9 and letters a..f)",
            @"\s*                         # Spaces",
            @"(?<count>[\d]+)             # Match Count (digit(s) between 0..9)",
            @"\s*                         # Spaces",
            @"(?<totalSize>[\d]+)         # Match Total Size (digit(s) between 0..9)",
            @"\s*                         # Spaces",
            @"(?<className>.*)            # Match the rest as Class Name");

        private static readonly Regex _mtRegex = new Regex(MtRegexpMatch,
            RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        private static readonly Regex _statRegex = new Regex(StatRegexMatch,
            RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        private static readonly char[] NewLineChars = Environment.NewLine.ToCharArray();

        public static IEnumerable<DumpHeapInfo> ParseStat(string output)
        {
            if (string.IsNullOrEmpty(output))
            {
                throw new ArgumentNullException(nameof(output));
            }

            // The result is lazy, so parsing happens only when callers enumerate it. Count must
            // fit an int or Convert throws, while total size is clamped, e.g. 3000000000 becomes
            // 2147483647. The class name group stops before \n but can keep a \r, which TrimEnd
            // strips.
            return _statRegex.Matches(output).Cast<Match>()
                .Where(match => match.Success)
                .Select(match => new DumpHeapInfo(
                    ConvertFromHex(match.Groups["mt"].Value),
                    Convert.ToInt32(match.Groups["count"].Value),
                    (int)Math.Min(Convert.ToInt64(match.Groups["totalSize"].Value), int.MaxValue),
                    match.Groups["className"].Value.TrimEnd(NewLineChars)
                    ));
        }

        /// <summary>
        /// Because this is an iterator, the empty-input check runs only when enumeration starts,
        /// not at the call.
        /// </summary>
        public static IEnumerable<IntPtr> ParseMt(string output)
        {
            if (string.IsNullOrEmpty(output))
            {
                throw new ArgumentNullException(nameof(output));
            }

            var matches = _mtRegex.Matches(output).Cast<Match>()
                .Where(match => match.Success)
                .Select(match => match.Value.TrimEnd(NewLineChars));

            foreach (var hexNumber in matches)
            {
                // HexNumber allows leading white space, so indentation captured by \s* still
                // parses; text that fails to parse is skipped.
                if (long.TryParse(hexNumber, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var number))
                {
                    yield return new IntPtr(number);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the text isn't valid hex.
        /// </summary>
        private static long ConvertFromHex(string input)
        {
            return !long.TryParse(input, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result) ?
                0 : 
                result;
        }
    }
}
