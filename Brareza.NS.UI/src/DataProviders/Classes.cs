/*
 * Plain data holders that implement Brareza.WebControls item interfaces for search-select lists,
 * tree views, open/save dialogs and bread crumbs. Each property reads and writes its own backing
 * field with no validation. The only derived type, OpenSaveItemPlusClass, passes text and value to
 * its base and adds two read-only values.
 */
using System.Collections;
using Brareza.NS;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Text/value pair. The parameterless constructor leaves both null until they are set.
	/// </summary>
	public class SearchSelectItemClass : ISearchSelectItem
	{
		protected string m_text;
		protected string m_value;

		public SearchSelectItemClass()
		{
		}

		public SearchSelectItemClass(string text, string value)
		{
			m_text = text;
			m_value = value;
		}

		#region Standard functionality
		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}


		public virtual string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}
		#endregion
	}

	/// <summary>
	/// Tree node. ChildNodes starts as an empty list, Selectable starts true, the other flags start
	/// false and the strings start null.
	/// </summary>
	public class TreeViewNodeClass : ITreeViewNode
	{
		/// <summary>
		/// The getter returns this list itself, so adding to it changes the node's children. The
		/// setter can replace it with any list, including null.
		/// </summary>
		protected System.Collections.Generic.IList<ITreeViewNode> nodes = new System.Collections.Generic.List<ITreeViewNode>();

		public virtual System.Collections.Generic.IList<ITreeViewNode> ChildNodes
		{
			get
			{
				return nodes;
			}
			set
			{
				nodes = value;
			}
		}
		
		protected string m_id;

		public virtual string Id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}
		
		protected string m_text;

		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}
		
		protected string m_imageUrl;

		public virtual string ImageUrl
		{
			get
			{
				return m_imageUrl;
			}
			set
			{
				m_imageUrl = value;
			}
		}

		protected bool m_expanded;
		public virtual bool Expanded
		{
			get
			{
				return m_expanded;
			}
			set
			{
				m_expanded = value;
			}
		}

		protected bool m_showCheckBox;

		public virtual bool ShowCheckBox
		{
			get
			{
				return m_showCheckBox;
			}
			set
			{
				m_showCheckBox = value;
			}
		}
		
		/// <summary>
		/// Initialised to true, so a node is selectable unless a caller turns this off.
		/// </summary>
		protected bool m_selectable = true;

		public virtual bool Selectable
		{
			get
			{
				return m_selectable;
			}
			set
			{
				m_selectable = value;
			}
		}

		protected bool m_selected;

		public virtual bool Selected
		{
			get
			{
				return m_selected;
			}
			set
			{
				m_selected = value;
			}
		}

	}

	/// <summary>
	/// There is no parameterless constructor, so text and value must be given at creation; either
	/// can still be changed through the setters.
	/// </summary>
	public class OpenSaveItemClass : IOpenSaveItem
	{
		protected string m_text;
		protected string m_value;

		public OpenSaveItemClass(string text, string value)
		{
			m_text = text;
			m_value = value;
		}

		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}

		public virtual string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}
	}

	/// <summary>
	/// CanEdit and ReferenceCount have getters only, so they keep the values passed to the
	/// constructor for the object's whole life.
	/// </summary>
	public class OpenSaveItemPlusClass : OpenSaveItemClass, IOpenSaveItemPlus
	{
		protected bool m_canEdit;
		protected int m_referenceCount;

		public OpenSaveItemPlusClass(string text, string value, bool canEdit, int referenceCount) : base(text, value)
		{
			m_canEdit = canEdit;
			m_referenceCount = referenceCount;
		}

		public bool CanEdit
		{
			get
			{
				return m_canEdit;
			}
		}

		public int ReferenceCount
		{
			get
			{
				return m_referenceCount;
			}
		}
	}

	/// <summary>
	/// Bread-crumb node. Every field starts at its default: null strings and HasChildren false.
	/// </summary>
	public class BreadCrumbNode : IBreadCrumbNode
	{
		protected string m_targetUrl;
		protected string m_text;
		protected string m_clientSideOnClick;
		protected bool m_hasChildren;
		protected string m_value;

		#region IBreadCrumbNode Members

		public virtual string TargetUrl
		{
			get
			{
				return m_targetUrl;
			}
			set
			{
				m_targetUrl = value;
			}
		}

		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}

		public virtual string ClientSideOnClick
		{
			get
			{
				return m_clientSideOnClick;
			}
			set
			{
				m_clientSideOnClick = value;
			}
		}

		public virtual bool HasChildren
		{
			get
			{
				return m_hasChildren;
			}
			set
			{
				m_hasChildren = value;
			}
		}

		public virtual string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		#endregion
	}
}
