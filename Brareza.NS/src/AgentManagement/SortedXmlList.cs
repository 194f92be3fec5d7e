using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.AgentManagement
{
	/// <summary>
	/// This is an extension of the standard XmlNodeList, it takes a standard xml node list,
	/// and sorts it based on the depth, in the heirarchy it is.
	/// </summary>
	class SortedXmlList : XmlNodeList
	{
		public SortedXmlList(XmlNodeList source)
		{
			_source = source;

			_lstIndexes = new List<NodeDepth>(_source.Count);

			Sort();
		}

		#region Nested type: NodeDepth

		private struct NodeDepth
		{
			public int Depth;
			public int Index;
		}

		#endregion

		readonly XmlNodeList _source;

		readonly List<NodeDepth> _lstIndexes;

		// The comparer is in critical code path; keep it a plain static method.
		private static int CompareByDepth(NodeDepth x, NodeDepth y)
		{
			if (x.Depth == y.Depth)
				return 0;
			// Inverted result so List.Sort puts the greatest depth first; equal depths return 0,
			// so their order is not kept stable.
			return (x.Depth < y.Depth ? 1 : -1);
		}

		/// <summary>
		/// Sorts the node indexes by their depth, deepest first.
		/// </summary>
		void Sort()
		{
			var iIndex = 0;
			foreach (XmlNode node in _source)
			{
				var i = 0;
				// Depth counts every ancestor up to the owner document, so a document's root
				// element has depth 1.
				for (var nodeTmp = node.ParentNode; nodeTmp != null; nodeTmp = nodeTmp.ParentNode)
					i++;
				_lstIndexes.Add(new NodeDepth { Index = iIndex, Depth = i });
				iIndex++;
			}

			_lstIndexes.Sort(CompareByDepth);
		}


		public override XmlNode Item(int index)
		{
			// Indexing uses the depth-sorted indexes, so Item matches enumeration order.
			if (index < 0 || index >= _lstIndexes.Count)
				return null;
			return _source.Item(_lstIndexes[index].Index);
		}

		public override IEnumerator GetEnumerator()
		{
			// Yields source nodes in depth-sorted order, deepest first.
			for (var i = 0; i < Count; i++)
				yield return _source.Item(_lstIndexes[i].Index);
		}



		public override int Count { get { return _source.Count; } }
	}
}
