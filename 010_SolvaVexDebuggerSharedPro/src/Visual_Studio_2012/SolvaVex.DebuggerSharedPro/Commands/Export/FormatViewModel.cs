using System;
using System.Collections.Generic;
using System.Text;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using ICSharpCode.AvalonEdit.Highlighting;
using System.IO;
using System.Reflection;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class FormatViewModel : ObservableObject
    {
        private readonly IThemingManager _themingManager;
        private Dictionary<string, System.Windows.Media.Color?> _csharpHighlightingDictionary;
        private string _valuePath;
        private ExportFormats _format;
        private Dictionary<string, System.Windows.Media.Color?> _xmlHighlightingDictionary;
        private readonly ObjectExporter _objectExporter;

        private Dictionary<string, System.Windows.Media.Color?> InitCsharpHighlightingDictionary()
        {
            return new Dictionary<string, System.Windows.Media.Color?>
            {
                {"Comment", _themingManager.GetVisualStudioItemForeground("Comment")},
                {"String", _themingManager.GetVisualStudioItemForeground("String")},
                {"Char", _themingManager.GetVisualStudioItemForeground("String")},
                {"ValueTypes", _themingManager.GetVisualStudioItemForeground("struct name")},
                {"ReferenceTypes", _themingManager.GetVisualStudioItemForeground("class name")},
                {"MethodCall", _themingManager.GetVisualStudioItemForeground("Plain Text")},
                {"NumberLiteral", _themingManager.GetVisualStudioItemForeground("Plain Text")},
                {"ThisOrBaseReference", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"NullOrValueKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"Keywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"GotoKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"ContextKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"ExceptionKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"CheckedKeyword", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"UnsafeKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"OperatorKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"ParameterModifiers", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"Modifiers", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"NamespaceKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"GetSetAddRemove", _themingManager.GetVisualStudioItemForeground("Plain Text")},
                {"TrueFalse", _themingManager.GetVisualStudioItemForeground("Keyword")},
                {"TypeKeywords", _themingManager.GetVisualStudioItemForeground("Keyword")}
            };
        }

        private Dictionary<string, System.Windows.Media.Color?> InitXmlHighlightingDictionary()
        {
            return new Dictionary<string, System.Windows.Media.Color?>
            {
                {"Comment", _themingManager.GetVisualStudioItemForeground("XML Comment")},
                {"CData", _themingManager.GetVisualStudioItemForeground("XML CData Section")},
                {"XmlDeclaration", _themingManager.GetVisualStudioItemForeground("XSLT Keyword")},
                {"XmlTag", _themingManager.GetVisualStudioItemForeground("XML Name")},
                {"AttributeName", _themingManager.GetVisualStudioItemForeground("XML Attribute")},
                {"AttributeValue", _themingManager.GetVisualStudioItemForeground("XML Attribute Value")},
                {"Entity", _themingManager.GetVisualStudioItemForeground("XML Name")}
            };
        }

        public FormatViewModel(ExportFormats format, IThemingManager themingManager, ObjectExporter objectExporter)
        {
            _objectExporter = objectExporter;
            _format = format;
            _themingManager = themingManager;
            InitHighlightingDictionaries();
        }

        private void InitHighlightingDictionaries()
        {
            _csharpHighlightingDictionary = InitCsharpHighlightingDictionary();
            _xmlHighlightingDictionary = InitXmlHighlightingDictionary();
        }

        public string TempFile
        {
            get
            {
                switch (_format)
                {
                    case ExportFormats.Xml:
                        return _objectExporter.TempXmlFilePath;
                    case ExportFormats.CSharp:
                        return _objectExporter.TempTxtFilePath;
                    default:
                        return ValuePath;
                }
            }
        }

        public string ValuePath
        {
            get { return _valuePath; }
            set
            {
                _valuePath = value;
                RaisePropertyChanged("ValuePath");
            }
        }

        public ExportFormats Format
        {
            get { return _format; }
            set
            {
                _format = value;
                RaisePropertyChanged("DisplayName");
            }
        }

        public string Text
        {
            get
            {
                if (TempFile != null && File.Exists(TempFile))
                {
                    using (var fs = new FileStream(TempFile, FileMode.Open, FileAccess.Read))
                    {
                        fs.Seek(0, SeekOrigin.Begin);
                        const int maxSize = 100000;
                        var data = new byte[Math.Min(maxSize, fs.Length)];
                        var bytesRead = fs.Read(data, 0, data.Length);
                        return new string(Encoding.UTF8.GetChars(data, 0, bytesRead));
                    }
                }
                return string.Empty;
            }
        }

        public IHighlightingDefinition Highlighting
        {
            get
            {
                var thisAssembly = Assembly.GetExecutingAssembly();
                IHighlightingDefinition highlighting;
                if (Format == ExportFormats.Json)
                {
                    var stream = thisAssembly.GetManifestResourceStream("DebuggerShared.UI.Highlighting.JsonLight.xshd");
                    if (stream != null)
                    {
                        var reader = new XmlTextReader(stream);
                        var definition = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                        reader.Close();
                        return definition;
                    }
                    return null;
                }
                highlighting = HighlightingManager.Instance.GetDefinition(DisplayName);

                foreach (var highlightingColor in highlighting.NamedHighlightingColors)
                {
                    switch (Format)
                    {
                        case ExportFormats.Xml:
                            if (_xmlHighlightingDictionary.ContainsKey(highlightingColor.Name))
                                if (_xmlHighlightingDictionary[highlightingColor.Name].HasValue)
                                    highlightingColor.Foreground = new SimpleHighlightingBrush(_xmlHighlightingDictionary[highlightingColor.Name].Value);
                            break;
                        case ExportFormats.CSharp:
                            if (_csharpHighlightingDictionary.ContainsKey(highlightingColor.Name))
                                if (_csharpHighlightingDictionary[highlightingColor.Name].HasValue)
                                    highlightingColor.Foreground = new SimpleHighlightingBrush(_csharpHighlightingDictionary[highlightingColor.Name].Value);
                            break;
                    }
                }

                return highlighting;
            }
        }

        public string DisplayName
        {
            get
            {
                switch (_format)
                {
                    case ExportFormats.CSharp:
                        return "C#";
                    case ExportFormats.Xml:
                        return "XML";
                    case ExportFormats.Json:
                        return "JSON";
                    default:
                        return string.Empty;
                }
            }
        }

        public void OnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            InitHighlightingDictionaries();
            RaisePropertyChanged("Highlighting");
        }
    }
}
