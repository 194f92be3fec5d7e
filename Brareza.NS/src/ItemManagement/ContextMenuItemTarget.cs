/*
 * Lists the numbered targets a context menu entry can send its action to, with every value written
 * out explicitly.
 */
using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Serializable because menu definitions are passed around; keep the numeric values stable.
	/// </summary>
	[Serializable]
	public enum ContextMenuItemTarget
	{
		/// <summary>
		/// None is 0, so an unset field of this type reads as None.
		/// </summary>
		None = 0,
		ModalDialog = 1,
		ItemCallback = 2,
		ContentArea = 3,
		NewWindow = 4,
		UseNavigateCtrl = 5,
		Separator = 6,
		ContextMenu = 7,
		ItemActionCallBack = 8,
		ClientSideScript = 9,
		VirtualWindow = 10,
		ForceNewWindow = 11,
		Resource = 12,
		Node = 13,
		Group = 14,
		ResourceOrGroup = 15,
		ResourceOrGroupOrNode = 16,
		ResourcesOrGroups = 17,
		MultiResource = 18,
		ActiveGroup = 19,
		ActiveGroupOrNode = 20,
		NavigationPane = 21,
		SelectedWindow = 22,
		SameFrame = 23,
		CurrentWindow = 24,
		Server = 25,
		HelpFrame = 26,
		PublicWebsite = 27,
		PostToServer = 28,
		PostToSameFrame = 29,
		Collection = 30,
		Item = 31,
		Blank = 32,
		Link = 33,
		TopFrame = 34,
		/// <summary>
		/// A new target goes after SuppliedGuid with the next number, 36, so no existing value
		/// shifts.
		/// </summary>
		SuppliedGuid = 35
	}
}
