using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Serializable because menu definitions are passed around; keep the numeric values stable.
	/// </summary>
	[Serializable]
	public enum ContextMenuItemTarget
	{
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
		ForceNewWindow = 11
	}
}
