// Stand-in for Microsoft's XmlBookmarkReader sample (Microsoft.Samples), which the export reader (010's ExportXmlReader)
// wraps around the JSON-as-XML reader: an XmlReader over another one that can mark its place (SetBookmark), read ahead,
// and go back to the mark (ReturnToAndRemoveBookmark). Nodes read while a bookmark is set are kept and read again.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Samples
{
    public class XmlBookmarkReader : XmlReader
    {
        private sealed class Attribute
        {
            public string Name, LocalName, NamespaceURI, Prefix, Value;
        }

        private sealed class Node
        {
            public XmlNodeType NodeType;
            public string Name, LocalName, NamespaceURI, Prefix, Value, BaseURI;
            public int Depth;
            public bool IsEmptyElement;
            public List<Attribute> Attributes = new List<Attribute>();
        }

        private readonly XmlReader _reader;
        private readonly List<Node> _nodes = new List<Node>();
        private readonly Dictionary<string, int> _bookmarks = new Dictionary<string, int>();
        private int _position = -1;
        private int _attribute = -1;
        private bool _onAttributeValue;
        private bool _eof;

        public XmlBookmarkReader(XmlReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        /// <summary>Marks the current node; reading on keeps the nodes until the reader returns to the mark.</summary>
        public void SetBookmark(string name)
        {
            _bookmarks[name] = _position;
        }

        /// <summary>Goes back to the node where the bookmark was set, and forgets the bookmark.</summary>
        public void ReturnToAndRemoveBookmark(string name)
        {
            if (!_bookmarks.TryGetValue(name, out int position))
            {
                throw new ArgumentException($"No bookmark named '{name}'.", nameof(name));
            }
            _bookmarks.Remove(name);
            _position = position;
            _attribute = -1;
            _onAttributeValue = false;
            _eof = false;
        }

        private Node Current => _position >= 0 && _position < _nodes.Count && !_eof ? _nodes[_position] : null;

        private Attribute CurrentAttribute => _attribute >= 0 ? Current.Attributes[_attribute] : null;

        public override bool Read()
        {
            _attribute = -1;
            _onAttributeValue = false;
            if (_position + 1 < _nodes.Count)
            {
                _position++;
                return true;
            }
            if (!_reader.Read())
            {
                _eof = true;
                return false;
            }
            if (_bookmarks.Count == 0)
            {
                // Nothing to go back to: keep the current node only.
                _nodes.Clear();
                _position = -1;
            }
            _nodes.Add(Capture());
            _position = _nodes.Count - 1;
            return true;
        }

        private Node Capture()
        {
            var node = new Node
            {
                NodeType = _reader.NodeType,
                Name = Atomize(_reader.Name),
                LocalName = Atomize(_reader.LocalName),
                NamespaceURI = Atomize(_reader.NamespaceURI),
                Prefix = Atomize(_reader.Prefix),
                Value = _reader.Value,
                BaseURI = _reader.BaseURI,
                Depth = _reader.Depth,
                IsEmptyElement = _reader.IsEmptyElement
            };
            if (_reader.MoveToFirstAttribute())
            {
                do
                {
                    node.Attributes.Add(new Attribute
                    {
                        Name = Atomize(_reader.Name),
                        LocalName = Atomize(_reader.LocalName),
                        NamespaceURI = Atomize(_reader.NamespaceURI),
                        Prefix = Atomize(_reader.Prefix),
                        Value = _reader.Value
                    });
                } while (_reader.MoveToNextAttribute());
                _reader.MoveToElement();
            }
            return node;
        }

        // XmlReader's ReadTo* helpers compare names by reference: names come from the name table.
        private string Atomize(string name) => _reader.NameTable?.Add(name) ?? name;

        public override XmlNodeType NodeType =>
            Current == null ? XmlNodeType.None : _onAttributeValue ? XmlNodeType.Text : _attribute >= 0 ? XmlNodeType.Attribute : Current.NodeType;

        public override string Name => _onAttributeValue ? string.Empty : CurrentAttribute?.Name ?? Current?.Name ?? string.Empty;

        public override string LocalName => _onAttributeValue ? string.Empty : CurrentAttribute?.LocalName ?? Current?.LocalName ?? string.Empty;

        public override string NamespaceURI => _onAttributeValue ? string.Empty : CurrentAttribute?.NamespaceURI ?? Current?.NamespaceURI ?? string.Empty;

        public override string Prefix => _onAttributeValue ? string.Empty : CurrentAttribute?.Prefix ?? Current?.Prefix ?? string.Empty;

        public override string Value => CurrentAttribute?.Value ?? Current?.Value ?? string.Empty;

        public override int Depth => Current == null ? 0 : Current.Depth + (_attribute >= 0 ? 1 : 0) + (_onAttributeValue ? 1 : 0);

        public override string BaseURI => Current?.BaseURI ?? string.Empty;

        public override bool IsEmptyElement => _attribute < 0 && Current != null && Current.IsEmptyElement;

        public override int AttributeCount => Current?.Attributes.Count ?? 0;

        public override bool EOF => _eof;

        public override ReadState ReadState =>
            _eof ? ReadState.EndOfFile : _position < 0 ? ReadState.Initial : _reader.ReadState == ReadState.Closed ? ReadState.Closed : ReadState.Interactive;

        public override XmlNameTable NameTable => _reader.NameTable;

        public override string GetAttribute(int i) => Current.Attributes[i].Value;

        public override string GetAttribute(string name) => FindAttribute(a => a.Name == name)?.Value;

        public override string GetAttribute(string name, string namespaceURI) =>
            FindAttribute(a => a.LocalName == name && a.NamespaceURI == (namespaceURI ?? string.Empty))?.Value;

        private Attribute FindAttribute(Predicate<Attribute> match) => Current == null ? null : Current.Attributes.Find(match);

        public override bool MoveToAttribute(string name) => MoveToAttributeWhere(a => a.Name == name);

        public override bool MoveToAttribute(string name, string ns) =>
            MoveToAttributeWhere(a => a.LocalName == name && a.NamespaceURI == (ns ?? string.Empty));

        private bool MoveToAttributeWhere(Predicate<Attribute> match)
        {
            int index = Current == null ? -1 : Current.Attributes.FindIndex(match);
            if (index < 0)
            {
                return false;
            }
            _attribute = index;
            _onAttributeValue = false;
            return true;
        }

        public override bool MoveToFirstAttribute()
        {
            if (AttributeCount == 0)
            {
                return false;
            }
            _attribute = 0;
            _onAttributeValue = false;
            return true;
        }

        public override bool MoveToNextAttribute()
        {
            if (_attribute + 1 >= AttributeCount)
            {
                return false;
            }
            _attribute++;
            _onAttributeValue = false;
            return true;
        }

        public override bool MoveToElement()
        {
            if (_attribute < 0)
            {
                return false;
            }
            _attribute = -1;
            _onAttributeValue = false;
            return true;
        }

        public override bool ReadAttributeValue()
        {
            if (_attribute < 0 || _onAttributeValue)
            {
                return false;
            }
            _onAttributeValue = true;
            return true;
        }

        public override string LookupNamespace(string prefix) => _reader.LookupNamespace(prefix);

        public override void ResolveEntity() => _reader.ResolveEntity();

        public override void Close() => _reader.Close();
    }
}
