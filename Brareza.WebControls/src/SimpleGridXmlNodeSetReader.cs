using System.Xml;

namespace Brareza.WebControls
{
	/// <summary>
	/// Walks the child elements of the element the reader stands on, one per Next call, and stops
	/// on that element's end tag.
	/// </summary>
	public class SimpleGridXmlNodeSetReader
	{
		private XmlReader _Reader;
		private int _ParentDepth;

		public SimpleGridXmlNodeSetReader(XmlReader r)
		{
			_Reader = r;
			_ParentDepth = r.Depth;
		}

		public bool Next()
		{
			while (_Reader.Read())
			{
				if (_Reader.Depth <= _ParentDepth)
				{
					return false;
				}
				if (_Reader.NodeType == XmlNodeType.Element && _Reader.Depth == _ParentDepth + 1)
				{
					return true;
				}
			}
			return false;
		}
	}
}
