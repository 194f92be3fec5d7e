/*
 * Declares a filter that maps a set of node ids within a tree fragment to a set, with XML
 * round-tripping.
 */
using System.Xml;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.Tree.Filters
{
	/// <summary>
	/// Summary description for TvfITreeFilter.
	/// </summary>
	public interface ITreeFilter
	{
		ISet<TreeNodeId> Filter(ISet<TreeNodeId> nodes, TreeFragment tree);
		bool Inheritable { get; }
		void FromXml(XmlNode node);
		void ToXml(XmlWriter xmlBuilder, string nodeName);
	}
}
