/*
 * Holds the layout and display data of one node as plain properties: position, size, depth, level,
 * and links to its parent and left sibling by integer ID. Every property reads and writes its
 * backing field directly, with no checks or derived values. Any consistency between fields, such
 * as ParentNodeId matching another node's ID, depends on the code that fills them in.
 */
namespace Brareza.WebControls
{
	public class Node
	{
		int _CumulativeDepth;
		int _Level;
		int _Width;
		int _Height;
		int _X;
		int _Y;
		int _ID;
		int _ParentNodeId;
		int _LongestRadius;
		int _LineAngelToParent;
		/// <summary>
		/// This is an int rather than a bool, and this class gives no meaning to its values.
		/// </summary>
		int _HasChildren;
		int _SiblingCount;
		int _LeftSiblingId;
		int _CumulativeWidth;
		int _LeftOffSet;

		/// <summary>
		/// String fields start empty rather than null, so a new Node's ImageUrl, Text and ToolTip
		/// can be concatenated or compared without null checks.
		/// </summary>
		string _ImageUrl="";
		/// <summary>
		/// Image size defaults to 35 by 35 until set.
		/// </summary>
		int _ImageWidth = 35;
		int _ImageHeight = 35;
		string _Text ="";
		string _ToolTip = "";

		public int CumulativeDepth
		{
			get { return _CumulativeDepth; }
			set { _CumulativeDepth = value;}
		}

		public int Level
		{
			get { return _Level; }
			set { _Level = value;}
		}

		public int Width
		{
			get { return _Width; }
			set { _Width = value;}
		}

		public int Height

		{
			get { return _Height; }
			set { _Height = value;}
		}

		public int X
		{
			get { return _X; }
			set { _X = value;}
		}
		public int Y
		{
			get { return _Y; }
			set { _Y = value;}
		}

		public int ID
		{
			get { return _ID; }
			set { _ID = value;}
		}

		public int ParentNodeId
		{
			get { return _ParentNodeId; }
			set { _ParentNodeId = value;}
		}

		public int LongestRadius
		{
			get { return _LongestRadius; }
			set { _LongestRadius = value;}
		}

		public int LineAngelToParent
		{
			get { return _LineAngelToParent; }
			set { _LineAngelToParent = value;}
		}

		public int HasChildren
		{
			get { return _HasChildren; }
			set { _HasChildren = value;}
		}

		public int SiblingCount
		{
			get { return _SiblingCount; }
			set { _SiblingCount = value;}
		}

		public int LeftSiblingId
		{
			get { return _LeftSiblingId; }
			set { _LeftSiblingId = value;}
		}

		public int CumulativeWidth
		{
			get { return _CumulativeWidth; }
			set { _CumulativeWidth = value;}
		}

		public int LeftOffSet
		{
			get { return _LeftOffSet; }
			set { _LeftOffSet = value;}
		}

		public string ImageUrl
		{
			get { return _ImageUrl; }
			set { _ImageUrl = value;}
		}

		public int ImageWidth
		{
			get { return _ImageWidth; }
			set { _ImageWidth = value;}
		}


		public int ImageHeight
		{
			get { return _ImageHeight; }
			set { _ImageHeight = value;}
		}

		public string Text
		{
			get { return _Text; }
			set { _Text = value;}
		}
		
		public string ToolTip
		{
			get { return _ToolTip; }
			set { _ToolTip = value;}
		}
	}
}
