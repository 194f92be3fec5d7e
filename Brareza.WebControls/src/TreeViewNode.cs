/*
 * Plain data holder for ITreeViewNode: every member is a get/set over a private field, and
 * ChildNodes starts as an empty list that a caller may replace.
 */
using System.Collections.Generic;

namespace Brareza.WebControls
{
	public class TreeViewNode : ITreeViewNode
	{
		/// <summary>
		/// Created per node, so two nodes share a child list only if one is assigned through
		/// ChildNodes.
		/// </summary>
		private IList<ITreeViewNode> nodes = new List<ITreeViewNode>();

		private string id;

		private string text;

		private string imageUrl;

		/// <summary>
		/// Expanded, Selected, Selectable and ShowCheckBox all start false.
		/// </summary>
		private bool expanded;
		private bool selected;

		private bool selectable;

		private bool showCheckBox;

		#region ITreeViewNode Members

		public IList<ITreeViewNode> ChildNodes
		{
			get { return nodes; }
			set { nodes = value; }
		}

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public string ImageUrl
		{
			get { return imageUrl; }
			set { imageUrl = value; }
		}

		public bool Expanded
		{
			get { return expanded; }
			set { expanded = value; }
		}

		public bool Selected
		{
			get { return selected; }
			set { selected = value; }
		}

		public bool Selectable
		{
			get { return selectable; }
			set { selectable = value; }
		}

		public bool ShowCheckBox
		{
			get { return showCheckBox; }
			set { showCheckBox = value; }
		}

		#endregion
	}
}
