using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.Samples;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class ExportXmlReader : XmlReader
    {
        private const string DateTimeFullyQualifiedTypeName = "System.DateTime";
        private const string typeElementName = "a:item";
        private const string bookmarkName = "Date";
        private readonly XmlBookmarkReader _baseReader;
        private readonly FileStream _stream;
        private readonly ExportProgressReport _progressReport;
        private bool _isLastWasDateTime;
        private DateTimeWritingState _dateTimeWritingState;
        private string _prevName;
        private string _dateTimeValue;
        private readonly List<string> _trivialTypesNames = new List<string> { "string", "number", "object" };

        public ExportXmlReader(XmlBookmarkReader baseReader, FileStream stream, ExportProgressReport progressReport)
        {
            _baseReader = baseReader;
            _stream = stream;
            _progressReport = progressReport;
        }

        public override bool Read()
        {
            var result = _baseReader.Read();
            var currentProgress = (double)_stream.Position / _stream.Length;
            _progressReport.ReportNewPercentageIfNecessary(currentProgress);
            ReadAndHandleDateTimeIfNeccesary();
            return result;
        }

        private void ReadAndHandleDateTimeIfNeccesary()
        {
            try
            {
                if (_isLastWasDateTime)
                {
                    if (_dateTimeWritingState == DateTimeWritingState.AlreadyWritten)
                    {
                        _dateTimeWritingState = DateTimeWritingState.NotDateTime;
                        while (!(_baseReader.NodeType == XmlNodeType.EndElement && _baseReader.Name == _prevName))
                            _baseReader.Read();
                        _isLastWasDateTime = false;
                    }
                    else
                        _dateTimeWritingState = DateTimeWritingState.ShouldBeWritten;
                }
                else
                {
                    _isLastWasDateTime = IsDateTime;
                    if (_isLastWasDateTime)
                    {
                        _prevName = _baseReader.Name;
                        _dateTimeValue = GetDateTimeValue();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to process date in XML serialization", ex, WarnOrErrorLevel.Error);
            }
        }

        private string GetDateTimeValue()
        {
            _baseReader.SetBookmark(bookmarkName);
            _baseReader.ReadToFollowing(typeElementName);
            var counter = 0;
            while (counter < 2)
            {
                _baseReader.Read();
                if (_baseReader.NodeType == XmlNodeType.Text)
                    counter++;
            }

            var value = _baseReader.Value;
            _baseReader.ReturnToAndRemoveBookmark(bookmarkName);
            return value;
        }

        private bool IsDateTime
        {
            get
            {
                if (_baseReader.ReadState != ReadState.Interactive || _baseReader.NodeType != XmlNodeType.Element || _baseReader.Name == typeElementName)
                    return false;
                _baseReader.SetBookmark(bookmarkName);
                if (!_baseReader.ReadToDescendant(typeElementName))
                {
                    _baseReader.ReturnToAndRemoveBookmark(bookmarkName);
                    return false;
                }
                if (!IsTypeAttribute())
                {
                    _baseReader.MoveToElement();
                    _baseReader.ReturnToAndRemoveBookmark(bookmarkName);
                    return false;
                }
                _baseReader.MoveToElement();
                _baseReader.MoveToContent();
                var result = _baseReader.ReadElementContentAsString() == DateTimeFullyQualifiedTypeName;
                _baseReader.ReturnToAndRemoveBookmark(bookmarkName);
                return result;
            }
        }

        private bool IsTypeAttribute()
        {
            return _baseReader.MoveToAttribute("item") && _baseReader.Value == "$type";
        }

        public override object ReadContentAsObject()
        {
            return _baseReader.ReadContentAsObject();
        }

        public override bool ReadContentAsBoolean()
        {
            return _baseReader.ReadContentAsBoolean();
        }

        public override DateTime ReadContentAsDateTime()
        {
            return _baseReader.ReadContentAsDateTime();
        }

        public override DateTimeOffset ReadContentAsDateTimeOffset()
        {
            return _baseReader.ReadContentAsDateTimeOffset();
        }

        public override double ReadContentAsDouble()
        {
            return _baseReader.ReadContentAsDouble();
        }

        public override float ReadContentAsFloat()
        {
            return _baseReader.ReadContentAsFloat();
        }

        public override decimal ReadContentAsDecimal()
        {
            return _baseReader.ReadContentAsDecimal();
        }

        public override int ReadContentAsInt()
        {
            return _baseReader.ReadContentAsInt();
        }

        public override long ReadContentAsLong()
        {
            return _baseReader.ReadContentAsLong();
        }

        public override string ReadContentAsString()
        {
            return _baseReader.ReadContentAsString();
        }

        public override object ReadContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver)
        {
            return _baseReader.ReadContentAs(returnType, namespaceResolver);
        }

        public override object ReadElementContentAsObject()
        {
            return _baseReader.ReadElementContentAsObject();
        }

        public override object ReadElementContentAsObject(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsObject(localName, namespaceURI);
        }

        public override bool ReadElementContentAsBoolean()
        {
            return _baseReader.ReadElementContentAsBoolean();
        }

        public override bool ReadElementContentAsBoolean(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsBoolean(localName, namespaceURI);
        }

        public override DateTime ReadElementContentAsDateTime()
        {
            return _baseReader.ReadElementContentAsDateTime();
        }

        public override DateTime ReadElementContentAsDateTime(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsDateTime(localName, namespaceURI);
        }

        public override double ReadElementContentAsDouble()
        {
            return _baseReader.ReadElementContentAsDouble();
        }

        public override double ReadElementContentAsDouble(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsDouble(localName, namespaceURI);
        }

        public override float ReadElementContentAsFloat()
        {
            return _baseReader.ReadElementContentAsFloat();
        }

        public override float ReadElementContentAsFloat(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsFloat(localName, namespaceURI);
        }

        public override decimal ReadElementContentAsDecimal()
        {
            return _baseReader.ReadElementContentAsDecimal();
        }

        public override decimal ReadElementContentAsDecimal(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsDecimal(localName, namespaceURI);
        }

        public override int ReadElementContentAsInt()
        {
            return _baseReader.ReadElementContentAsInt();
        }

        public override int ReadElementContentAsInt(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsInt(localName, namespaceURI);
        }

        public override long ReadElementContentAsLong()
        {
            return _baseReader.ReadElementContentAsLong();
        }

        public override long ReadElementContentAsLong(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsLong(localName, namespaceURI);
        }

        public override string ReadElementContentAsString()
        {
            return _baseReader.ReadElementContentAsString();
        }

        public override string ReadElementContentAsString(string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAsString(localName, namespaceURI);
        }

        public override object ReadElementContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver)
        {
            return _baseReader.ReadElementContentAs(returnType, namespaceResolver);
        }

        public override object ReadElementContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver, string localName, string namespaceURI)
        {
            return _baseReader.ReadElementContentAs(returnType, namespaceResolver, localName, namespaceURI);
        }

        public override string GetAttribute(string name)
        {
            return _baseReader.GetAttribute(name);
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            return _baseReader.GetAttribute(name, namespaceURI);
        }

        public override string GetAttribute(int i)
        {
            return _baseReader.GetAttribute(i);
        }

        public override bool MoveToAttribute(string name)
        {
            return _baseReader.MoveToAttribute(name);
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            return _baseReader.MoveToAttribute(name, ns);
        }

        public override void MoveToAttribute(int i)
        {
            _baseReader.MoveToAttribute(i);
        }

        public override bool MoveToFirstAttribute()
        {
            var moveToFirstAttribute = _baseReader.MoveToFirstAttribute();
            return IsTrivialTypeAttribute() ? _baseReader.MoveToNextAttribute() : moveToFirstAttribute;
        }
        
        public override bool MoveToNextAttribute()
        {
            var moveToNextAttribute = _baseReader.MoveToNextAttribute();
            return IsTrivialTypeAttribute() ? _baseReader.MoveToNextAttribute() : moveToNextAttribute;
        }

        private bool IsTrivialTypeAttribute()
        {
            return _baseReader.Name == "type" && _trivialTypesNames.Contains(_baseReader.Value);
        }

        public override bool MoveToElement()
        {
            return _baseReader.MoveToElement();
        }

        public override bool ReadAttributeValue()
        {
            if (IsTrivialTypeAttribute())
                return false;
            return _baseReader.ReadAttributeValue();
        }

        public override void Close()
        {
            _baseReader.Close();
        }

        public override void Skip()
        {
            _baseReader.Skip();
        }

        public override string LookupNamespace(string prefix)
        {
            return _baseReader.LookupNamespace(prefix);
        }

        public override void ResolveEntity()
        {
            _baseReader.ResolveEntity();
        }

        public override int ReadContentAsBase64(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadContentAsBase64(buffer, index, count);
        }

        public override int ReadElementContentAsBase64(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadElementContentAsBase64(buffer, index, count);
        }

        public override int ReadContentAsBinHex(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadContentAsBinHex(buffer, index, count);
        }

        public override int ReadElementContentAsBinHex(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadElementContentAsBinHex(buffer, index, count);
        }

        public override int ReadValueChunk(char[] buffer, int index, int count)
        {
            return _baseReader.ReadValueChunk(buffer, index, count);
        }

        public override string ReadString()
        {
            return _baseReader.ReadString();
        }

        public override XmlNodeType MoveToContent()
        {
            return _baseReader.MoveToContent();
        }

        public override void ReadStartElement()
        {
            _baseReader.ReadStartElement();
        }

        public override void ReadStartElement(string name)
        {
            _baseReader.ReadStartElement(name);
        }

        public override void ReadStartElement(string localname, string ns)
        {
            _baseReader.ReadStartElement(localname, ns);
        }

        public override string ReadElementString()
        {
            return _baseReader.ReadElementString();
        }

        public override string ReadElementString(string name)
        {
            return _baseReader.ReadElementString(name);
        }

        public override string ReadElementString(string localname, string ns)
        {
            return _baseReader.ReadElementString(localname, ns);
        }

        public override void ReadEndElement()
        {
            _baseReader.ReadEndElement();
        }

        public override bool IsStartElement()
        {
            return _baseReader.IsStartElement();
        }

        public override bool IsStartElement(string name)
        {
            return _baseReader.IsStartElement(name);
        }

        public override bool IsStartElement(string localname, string ns)
        {
            return _baseReader.IsStartElement(localname, ns);
        }

        public override bool ReadToFollowing(string name)
        {
            return _baseReader.ReadToFollowing(name);
        }

        public override bool ReadToFollowing(string localName, string namespaceURI)
        {
            return _baseReader.ReadToFollowing(localName, namespaceURI);
        }

        public override bool ReadToDescendant(string name)
        {
            return _baseReader.ReadToDescendant(name);
        }

        public override bool ReadToDescendant(string localName, string namespaceURI)
        {
            return _baseReader.ReadToDescendant(localName, namespaceURI);
        }

        public override bool ReadToNextSibling(string name)
        {
            return _baseReader.ReadToNextSibling(name);
        }

        public override bool ReadToNextSibling(string localName, string namespaceURI)
        {
            return _baseReader.ReadToNextSibling(localName, namespaceURI);
        }

        public override string ReadInnerXml()
        {
            return _baseReader.ReadInnerXml();
        }

        public override string ReadOuterXml()
        {
            return _baseReader.ReadOuterXml();
        }

        public override XmlReader ReadSubtree()
        {
            return _baseReader.ReadSubtree();
        }

        public new void Dispose()
        {
            _baseReader.Dispose();
        }

        public override Task<string> GetValueAsync()
        {
            return _baseReader.GetValueAsync();
        }

        public override Task<object> ReadContentAsObjectAsync()
        {
            return _baseReader.ReadContentAsObjectAsync();
        }

        public override Task<string> ReadContentAsStringAsync()
        {
            return _baseReader.ReadContentAsStringAsync();
        }

        public override Task<object> ReadContentAsAsync(Type returnType, IXmlNamespaceResolver namespaceResolver)
        {
            return _baseReader.ReadContentAsAsync(returnType, namespaceResolver);
        }

        public override Task<object> ReadElementContentAsObjectAsync()
        {
            return _baseReader.ReadElementContentAsObjectAsync();
        }

        public override Task<string> ReadElementContentAsStringAsync()
        {
            return _baseReader.ReadElementContentAsStringAsync();
        }

        public override Task<object> ReadElementContentAsAsync(Type returnType, IXmlNamespaceResolver namespaceResolver)
        {
            return _baseReader.ReadElementContentAsAsync(returnType, namespaceResolver);
        }

        public override Task<bool> ReadAsync()
        {
            return _baseReader.ReadAsync();
        }

        public override Task SkipAsync()
        {
            return _baseReader.SkipAsync();
        }

        public override Task<int> ReadContentAsBase64Async(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadContentAsBase64Async(buffer, index, count);
        }

        public override Task<int> ReadElementContentAsBase64Async(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadElementContentAsBase64Async(buffer, index, count);
        }

        public override Task<int> ReadContentAsBinHexAsync(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadContentAsBinHexAsync(buffer, index, count);
        }

        public override Task<int> ReadElementContentAsBinHexAsync(byte[] buffer, int index, int count)
        {
            return _baseReader.ReadElementContentAsBinHexAsync(buffer, index, count);
        }

        public override Task<int> ReadValueChunkAsync(char[] buffer, int index, int count)
        {
            return _baseReader.ReadValueChunkAsync(buffer, index, count);
        }

        public override Task<XmlNodeType> MoveToContentAsync()
        {
            return _baseReader.MoveToContentAsync();
        }

        public override Task<string> ReadInnerXmlAsync()
        {
            return _baseReader.ReadInnerXmlAsync();
        }

        public override Task<string> ReadOuterXmlAsync()
        {
            return _baseReader.ReadOuterXmlAsync();
        }

        public override XmlReaderSettings Settings => _baseReader.Settings;

        public override XmlNodeType NodeType => _dateTimeWritingState == DateTimeWritingState.ShouldBeWritten ? XmlNodeType.Text : _baseReader.NodeType;

        public override string Name => _baseReader.Name;

        public override string LocalName => _baseReader.LocalName;

        public override string NamespaceURI => _baseReader.NamespaceURI;

        public override string Prefix => _baseReader.Prefix;

        public override bool HasValue => _baseReader.HasValue;

        public override string Value
        {
            get
            {
                if (_dateTimeWritingState == DateTimeWritingState.ShouldBeWritten)
                {
                    _dateTimeWritingState = DateTimeWritingState.AlreadyWritten;
                    return _dateTimeValue;
                }
                return _baseReader.Value;
            }
        }

        public override int Depth => _baseReader.Depth;

        public override string BaseURI => _baseReader.BaseURI;

        public override bool IsEmptyElement => _baseReader.IsEmptyElement;

        public override bool IsDefault => _baseReader.IsDefault;

        public override char QuoteChar => _baseReader.QuoteChar;

        public override XmlSpace XmlSpace => _baseReader.XmlSpace;

        public override string XmlLang => _baseReader.XmlLang;

        public override IXmlSchemaInfo SchemaInfo => _baseReader.SchemaInfo;

        public override Type ValueType => _baseReader.ValueType;

        public override int AttributeCount => _baseReader.AttributeCount;

        public override string this[int i] => _baseReader[i];

        public override string this[string name] => _baseReader[name];

        public override string this[string name, string namespaceURI] => _baseReader[name, namespaceURI];

        public override bool EOF => _baseReader.EOF;

        public override ReadState ReadState => _baseReader.ReadState;

        public override XmlNameTable NameTable => _baseReader.NameTable;

        public override bool CanResolveEntity => _baseReader.CanResolveEntity;

        public override bool CanReadBinaryContent => _baseReader.CanReadBinaryContent;

        public override bool CanReadValueChunk => _baseReader.CanReadValueChunk;

        public override bool HasAttributes => _baseReader.HasAttributes;

        public enum DateTimeWritingState
        {
            NotDateTime,
            ShouldBeWritten,
            AlreadyWritten
        }
    }
}
