using System;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Handles the creation of an item by a control.
	/// </summary>
	public delegate void ItemCreatedEventHandler(object sender, EventArgs e);
}
