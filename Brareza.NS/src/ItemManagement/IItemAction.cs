using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Implementing this interface allows an implementation of this interface
	/// to register for functional item actions that can display on the actions button
	/// </summary>
	[Guid("4B469D0F-0688-4c9f-8D2E-CB5CF8D45FDC")]
	public interface IItemAction
	{
		/// <summary>
		/// The Item action GUID.
		/// </summary>
		Guid Guid
		{
			// Each action is identified by its guid, so guids must be unique across actions.
			get;
		}

		/// <summary>
		/// The unique item action name
		/// </summary>
		string Name
		{
			get;
		}

		/// <summary>
		/// The description of the item action
		/// </summary>
		string Description
		{
			get;
		}

		/// <summary>
		/// The Itemaction target type.
		/// - ItemCallBack
		/// - ModalDialog
		/// - NewWindow
		/// - NamedWindow
		/// </summary>
		ItemActionTarget TargetType
		{
			// With ItemCallback, the owner is expected to implement IItemActionCallback.
			get;
		}

		/// <summary>
		/// The Itemaction image url
		/// </summary>
		string ActionImageUrl
		{
			get;
		}

		/// <summary>
		/// The callback data string.
		/// </summary>
		string CallbackData
		{
			get;
		}

		/// <summary>
		/// Determines whether the item action shoudl apply or not, based on the server side criteria.
		/// Indicates whether this item action applies to this item.
		/// </summary>
		/// <param name="itemGuids">the items you check against</param>
		/// <returns>true if applies, false if not</returns>
		bool DoesItemActionApply( GuidCollection itemGuids );

		/// <summary>
		/// Determines whether the item action applies or not, based on whether the implmenting object
		/// is registered as supporting the item type associated with the guid passed in.
		/// </summary>
		/// <param name="itemGuid">A file which determines item action list.</param>
		/// <returns>true if applies, false if not</returns>
		bool DoesItemActionApply(Guid itemGuid);

		/// <summary>
		/// is enabled (reserved)
		/// </summary>
		bool Enabled
		{
			// Reserved, so callers may not consult this flag.
			get;
		}

		/// <summary>
		/// size of the popup window (reserved)
		/// </summary>
		WindowSizeEnum WindowSize
		{
			get;
		}

		/// <summary>
		/// Class references to get this object (should always include root)
		/// </summary>
		GuidCollection AppliesToClasses
		{
			get;
		}

		/// <summary>
		/// Gets the action target URL
		/// </summary>
		/// <param name="itemGuids"></param>
		/// <returns></returns>
		string GetItemActionUrl( GuidCollection itemGuids );
		/// <summary>
		/// Gets the action target URL
		/// </summary>
		/// <param name="itemGuid"></param>
		/// <returns></returns>
		string GetItemActionUrl(Guid itemGuid);
	}
}
