using System;
using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// Walks the child elements of the element the reader stands on: each Next places the reader on the
    /// next child, and returns false at the parent's end tag. A child the caller did not read is skipped.
    /// </summary>
    public class XmlNodeSetReader : IDisposable
    {
        private readonly XmlReader _reader;
        private readonly int _childDepth;
        private bool _started;
        private bool _done;
        private int _line;
        private int _position;

        public XmlNodeSetReader(XmlReader reader)
        {
            _reader = reader;
            _childDepth = reader.Depth + 1;
            _done = reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement;
        }

        public bool Next()
        {
            if (_done)
            {
                return false;
            }

            if (!_started)
            {
                _started = true;
                _reader.Read();
            }
            else if (IsOnReturnedChild())
            {
                _reader.Skip();
            }
            else
            {
                _reader.Read();
            }

            while (!_reader.EOF && _reader.Depth >= _childDepth)
            {
                if (_reader.NodeType == XmlNodeType.Element && _reader.Depth == _childDepth)
                {
                    var lineInfo = _reader as IXmlLineInfo;
                    _line = lineInfo != null ? lineInfo.LineNumber : 0;
                    _position = lineInfo != null ? lineInfo.LinePosition : 0;
                    return true;
                }
                _reader.Read();
            }

            _done = true;
            return false;
        }

        private bool IsOnReturnedChild()
        {
            if (_reader.NodeType != XmlNodeType.Element || _reader.Depth != _childDepth)
            {
                return false;
            }
            var lineInfo = _reader as IXmlLineInfo;
            return lineInfo == null || !lineInfo.HasLineInfo() || (lineInfo.LineNumber == _line && lineInfo.LinePosition == _position);
        }

        public void Dispose()
        {
        }
    }
}
