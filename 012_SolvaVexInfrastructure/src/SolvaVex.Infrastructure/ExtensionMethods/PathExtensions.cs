/*
 * Static helpers for joining, comparing, stamping and sanitizing file paths and names; they share
 * no state, and only ValidateFileNameNotExist queries the file system.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class PathExtensions
    {
        public static string Combine(params string[] parts)
        {
            if (!parts.Any())
            {
                throw new ArgumentException("'parts' count must be bigger than 0");
            }

            // Folds the remaining parts in order with Path.Combine, which discards everything
            // before a later rooted part.
            var path = parts[0];
            for (var i = 1; i < parts.Length; i++)
            {
                path = Path.Combine(path, parts[i]);
            }

            return path;
        }

        public static bool IsSameFileName(this string pathA, string pathB)
        {
            // Compares the whole strings, not only the file names, ignoring case; two nulls are
            // equal.
            return string.Equals(pathB, pathA, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string GetFileNameWithoutExtensionSafe(string path)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception)
            {
                // Returns the input unchanged if the framework throws for it.
                return path;
            }
        }

        public static string ToUniqueDatetimeName(this string fileName)
        {
            return fileName + " " + DateTime.Now.ToString(@"yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture);
        }

        public static string RemoveFileNameInvalidCharacters(this string fileName, string replaceWith = null)
        {
            var replaceWithValue = string.IsNullOrEmpty(replaceWith) ? " " : replaceWith;

            var invalid = new string(Path.GetInvalidFileNameChars());
            var escapedInvalid = Regex.Escape(invalid);
            // The first alternative removes trailing dots plus any invalid characters just before
            // them; the second replaces each run of invalid characters once, so "a:b.." becomes "a
            // b " by default.
            var regexPattern = $"([{escapedInvalid}]*\\.+$)|([{escapedInvalid}]+)";
            return Regex.Replace(fileName, regexPattern, replaceWithValue);
        }

        public static string ValidateFileNameNotExist(this string fullFileName)
        {
            if (!File.Exists(fullFileName))
            {
                return fullFileName;
            }
            var extension = Path.GetExtension(fullFileName) ?? string.Empty;
            // Keeps the directory and extension and appends "_" plus a new GUID to the name; the
            // new path is not checked again.
            return Path.Combine(Path.GetDirectoryName(fullFileName) ?? string.Empty, $"{Path.GetFileNameWithoutExtension(fullFileName)}_{Guid.NewGuid()}{extension}");
        }
    }
}
