using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// A class which provides an implementation of the IItemPresentation interface
	/// can register for presentation content.  It has two main responsibilities:
	/// 1: provide tree node classes for locating it in the navtree
	/// 2: provide an asp page to follow in order to present the content
	/// </summary>
	[Guid("487C4ECC-8D65-42b5-8D3D-7D5C448D008D")]
	public interface IItemPresentation : IItem
	{
		/// <summary>
		/// Returns the tree node image
		/// for the item passed in.
		/// </summary>
		string GetTreeNodeImage(TreeNodeImage image);

		/// <summary>
		/// Returns The url of the application following MVC (Model-View-Controller) principle. It should point to item's view's begin.
		/// </summary>
		string GetUrl(Hashtable args);

		/// <summary>
		/// A Xml formatted ContextMenu object.
		/// Return value is XML string which obtained from ContextMenu.ToXml().
		/// </summary>
		ContextMenu GetCurrentContextMenu ( Hashtable args );

		/// <exclude/>
		bool SupportsDownLevelBrowser();
	}

	/// <exclude/>
	[Guid("1F35D836-B78B-4893-AEBA-02F8E29D6F44")]
	public interface IItemPresentation2 : IItemPresentation, IItem
	{
		/// <exclude/>
		string HelpTopicID{ get; }

		/// <exclude/>
		string HelpProductID { get; }
	}
}
