using System;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// This interface represents any menu bar base class, whether it be a menu
	/// bar or a menu item
	/// </summary>
	public interface IContextMenuBase
	{
		/// <summary>
		/// Identifies the theme in a configuration file.
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// The name of the menu bar base class
		/// </summary>
		string LocalisedName { get; }

		/// <summary>
		/// Data that can be passed from item action callbacks
		/// </summary>
		string Data { get; }

		/// <summary>
		/// Either a partial path, for pages of an item or the virtual root.
		/// If it is an absolute, such as http://server/ then it is treated
		/// as a url-
		/// </summary>
		string TargetName { get; }

		/// <exclude />
		ContextMenuItemTarget Target { get; }

		/// <summary>
		/// whether or not to display this item
		/// </summary>
		bool IsEnabled { get; }

		/// <exclude />
		void ToXml ( XmlTextWriter xmlTextWriter );

		/// <exclude />
		string ToXml ();

	}

	/// <summary>
	/// This interface represents any menu bar base class, whether it be a menu
	/// bar or a menu item
	/// </summary>
	public interface IContextMenuBase2 : IContextMenuBase
	{
		/// <exclude />
		string PostData
		{
			// Extends IContextMenuBase with data that is posted along with the navigation.
			get;
		}
	}
}
