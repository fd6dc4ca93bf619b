using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Microsoft.Samples;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Infrastructure.Strings;

// ReSharper disable once CheckNamespace
namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
	/// <summary>A exporter object for variables.</summary>
    public class ObjectExporter
    {
        /// <summary>
        /// Passed on to the JSON serialization engine and to the Excel exporter.
        /// </summary>
        private readonly SemanticPosition _semanticPosition;
	    /// <summary>Temporary full path to the xml file.</summary>
        public string TempXmlFilePath;
		/// <summary>Temporary full path to the txt file (for C#).</summary>
        public string TempTxtFilePath;

        /// <summary>
        /// Temp file names look like "temp yyyy-MM-dd_HH-mm-ss-fff.txt". Invariant culture keeps
        /// digits and separators independent of locale, and milliseconds make clashes between quick
        /// exports less likely.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd_HH-mm-ss-fff";
        /// <summary>
        /// Number of characters per write; progress is reported after each chunk.
        /// </summary>
        private const int ChunkSize = 10000;
        /// <summary>
        /// Progress is split into two phases: deserializing covers 0 to 0.9, and writing C# covers
        /// 0.9 to 1.0. The two constants must sum to 1.
        /// </summary>
        public const double DeserializingJsonPercentage = 0.9;
        public const double WritingCSharpCodePercentage = 0.1;

        /// <summary>Initializes a new instance of the <see cref="ObjectExporter"/> class.</summary>
        /// <param name="semanticPosition">The semantic position.</param>
        public ObjectExporter(SemanticPosition semanticPosition)
        {
            _semanticPosition = semanticPosition;
        }

	    /// <summary>Exports the specified object to a file.</summary>
        /// <param name="format">The format.</param>
	    /// <param name="path">The path.</param>
	    /// <param name="value">The value.</param>
	    /// <param name="progressReport">The progress report.</param>
	    /// <exception cref="ArgumentOutOfRangeException">format - null</exception>
        public void Export(ExportFormats format, string path, IDataValue value, ExportProgressReport progressReport)
        {
            switch (format)
            {
                case ExportFormats.Xml:
                    ExportToXml(path, progressReport);
                    break;
                case ExportFormats.Excel:
                    ExportToExcel(value);
                    break;
                case ExportFormats.CSharp:
                    ExportToCSharp(path, value.InternalName, progressReport);
                    break;
                case ExportFormats.Json:
                    // Do nothing here, we already have the file...
                    break;
                default:
                    // Any format without a case throws.
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

	    /// <summary>Exports the specified object to a C# file.</summary>
        /// <param name="jsonPath">The path.</param>
	    /// <param name="rootName">Name of the variable being exported.</param>
	    /// <param name="progressReport">The progress report.</param>
        public void ExportToCSharp(string jsonPath, string rootName, ExportProgressReport progressReport)
        {
            // The previous file path is kept so it can be restored on cancellation, or deleted
            // after success.
            var oldPath = TempTxtFilePath;
            var jsonSerializationEngine = new JsonSerializationEngine(_semanticPosition);
            var time = " " + DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            // Each run gets a new file, so the previous export stays on disk until the new one is
            // complete.
            TempTxtFilePath = Path.Combine(Consts.TempFolder, "temp" + time + ".txt");
            try
            {
                var debugValue = jsonSerializationEngine.DeserializeInDebugger(jsonPath, rootName, progressReport);
                string result = new CSharpExporter().ExportToCSharp(debugValue, progressReport);
                using (Stream outputStream = new FileStream(TempTxtFilePath, FileMode.Create))
                {
                    int i = 0;
                    // A 25,000-character result is written as 10,000, 10,000 and 5,000 characters.
                    // An empty result writes nothing and reports no progress.
                    while (i * ChunkSize < result.Length)
                    {
                        outputStream.WriteString(result.Substring(i * ChunkSize, Math.Min(ChunkSize, result.Length - i * ChunkSize)));

                        // Updating the Progress Bar.
                        i++;
                        // At one byte per character, after the first of those chunks the progress
                        // is 0.9 + 0.1 * 10,000 / 25,000 = 0.94.
                        double percentage =DeserializingJsonPercentage +
                                              WritingCSharpCodePercentage *outputStream.Position / result.Length;
                        progressReport.ReportNewPercentageIfNecessary(percentage);
                    }
                    outputStream.Flush();
                    TryDeleteFile(oldPath); // Only delete prior file upon success
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is handled here: the partial file is deleted and the previous
                // path restored. Other exceptions propagate.
                TryDeleteFile(TempTxtFilePath);
                TempTxtFilePath = oldPath;
            }
        }

        /// <summary>Exports the specified object to a XML file.</summary>
	    /// <param name="jsonFilePath">The path.</param>
	    /// <param name="progressReport">The progress report.</param>
        // similar to http://www.codeproject.com/Articles/43031/Querying-JSON-using-XPath
        public void ExportToXml(string jsonFilePath, ExportProgressReport progressReport)
        {
            // Reads the .bin sibling of the given path, e.g. "data.json" becomes "data.bin".
            jsonFilePath = Path.ChangeExtension(jsonFilePath, "bin");

            // Opened read-only with FileShare.Read, so other readers can keep the file open at the
            // same time.
            var fileStream = new FileStream(jsonFilePath, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            // The JSON reader exposes the JSON as XML nodes. The bookmark reader and
            // ExportXmlReader wrap it, and the latter also gets the stream and the progress
            // report.
            var exportXmlReader = new ExportXmlReader(
                new XmlBookmarkReader(JsonReaderWriterFactory.CreateJsonReader(fileStream, XmlDictionaryReaderQuotas.Max)), fileStream, progressReport);

            // Same keep-and-restore handling of the previous path as the C# export.
            var oldPath = TempXmlFilePath;

            var time = " " + DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            TempXmlFilePath = Path.Combine(Consts.TempFolder, "temp" + time + ".xml");
            // Created before the try so that the cancellation handler can dispose it.
            var tempFileStream = new FileStream(TempXmlFilePath, FileMode.Create);
            try
            {
                // The source stream and reader are disposed by these using blocks, before the temp
                // stream.
                using (fileStream)
                {
                    using (exportXmlReader)
                    {
                        // Output is indented, has no XML declaration, and omits duplicate
                        // namespace declarations.
                        var writeSettings = new XmlWriterSettings
                        {
                            Indent = true,
                            OmitXmlDeclaration = true,
                            Encoding = System.Text.Encoding.Default,
                            NamespaceHandling = NamespaceHandling.OmitDuplicates
                        };
                        using (XmlWriter writer = XmlWriter.Create(tempFileStream, writeSettings))
                        {
                            try
                            {
                                // defattr true makes WriteNode copy default attributes from the
                                // reader.
                                writer.WriteNode(exportXmlReader, defattr: true);
                            }
                            catch
                            {
                                // Failing with FProj... no need to hide it, since the file is already
                                // corrupted, it is filled up with garbage-values
                            }
                            // Flushing before closing moves buffered output into the temp stream.
                            writer.Flush();
                            writer.Close();
                        }
                    }
                }
                // The temp stream is not under a using block, so it is disposed explicitly here
                // once the file is complete.
                tempFileStream.Dispose();
                TryDeleteFile(oldPath); //only delete prior file upon success
            }
            catch (OperationCanceledException)
            {
                tempFileStream.Dispose();
                // The partial XML file is removed and the previous path restored, so
                // TempXmlFilePath keeps naming the last complete export.
                TryDeleteFile(TempXmlFilePath);
                TempXmlFilePath = oldPath;
            }
        }

        /// <summary>Exports the specified object to a Excel file.</summary>
        /// <param name="value">The value.</param>
        public void ExportToExcel(IDataValue value)
        {
            // The file name is built from the variable name with the debugger type proxy text
            // removed, made unique with a date-time, and stripped of characters invalid in file
            // names.
            var childName = value.InternalName.ShortenStringByRemovingDebuggerTypeProxy()
                                .ToUniqueDatetimeName().RemoveFileNameInvalidCharacters() + ".xlsx";
            string path = Path.Combine(Consts.TempFolder, childName);
            path = path.ValidateFileNameNotExist();
            new ExcelExporter().ExportToExcel(path, value, _semanticPosition);
        }

        /// <summary>Attempts to delete a file without showing any global notification.</summary>
        /// <param name="path">The path.</param>
        public static void TryDeleteFile(string path)
        {
            // Any failure to delete is swallowed, leaving the file in place without notifying
            // anyone.
            try
            {
                if (File.Exists(path) && !string.IsNullOrWhiteSpace(path))
                    File.Delete(path);
            }
            catch
            {
            }
        }
    }

    /// <summary>
	/// A highlighter brush for a single color.
	/// By default, WPF only serializes a reference to SolidColorBrush.RedBrush as "{x:Static Brushes.Red}".
	/// However, that doesn't work for brushes of different colors.
	/// This brush will serialize any SolidColorBrush as a simple color value.
	/// </summary>
	[Serializable]
	sealed class SimpleHighlightingBrush : HighlightingBrush, System.Runtime.Serialization.ISerializable
	{
		private readonly SolidColorBrush brush;

		public SimpleHighlightingBrush(SolidColorBrush brush)
		{
			// The caller's brush is frozen in place, so it becomes immutable and can be shared
			// across threads.
			brush.Freeze();
			this.brush = brush;
		}

		public SimpleHighlightingBrush(Color color)
			: this(new SolidColorBrush(color))
		{
		}

		/// <summary>
		/// Serialization constructor. It reads the "color" key written by GetObjectData; the two
		/// keys must match.
		/// </summary>
		SimpleHighlightingBrush(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// ColorConverter parses the "#AARRGGBB" text that Color.ToString produces.
			this.brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString("color")));
			this.brush.Freeze();
		}

		public override Brush GetBrush(ITextRunConstructionContext context)
		{
			return this.brush;
		}

		public override string ToString()
		{
			return this.brush.ToString();
		}

		void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Invariant culture keeps the color text parseable whatever the locale.
			info.AddValue("color", this.brush.Color.ToString(CultureInfo.InvariantCulture));
		}
	}
}
