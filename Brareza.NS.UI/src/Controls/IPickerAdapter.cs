using System;
using System.Web ;
using System.Web.UI ;


namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This the interface that needs to be implemented by the control that is used
	/// to add additional item picker wrapper controls to the item picker user control
	/// (e.g. AgentSettings.ColletorEvents.CollectorSchedulePickerControl).
	/// </summary>
	/// <remarks>
	/// The host class will be responsible for delegating all event handling, persisting
	/// and restoring of the ViewState, and re-instantiation of the control.  The control
	/// implementing the IPickerAdapter interface should then simply return the values
	/// requested.
	/// </remarks>
	[Obsolete("This class will be removed or made internal to the platform.")]
	public interface IPickerAdapter
	{
		/// <summary>
		/// This method allows the implementing controller to configure the picker control
		/// appropriately before it is created.
		/// </summary>
		/// <param name="control">
		/// A reference to the picker control.  This will be changed to another type when
		/// the item picker is converted to the base ItemPicker control.
		/// </parameter>
		void ConfigurePicker(Control control);

		/// <summary>
		/// This method allows the implementing controller to create and inser the picker
		/// into the user interface after the control has been configured
		/// </summary>
		/// <param name="control">
		/// A reference to the picker control.  This will be changed to another type when
		/// the item picker is converted to the base ItemPicker control.
		/// </parameter>
		/// <param name="postBack">
		/// True if this method was called as a result of an item picker change selection
		/// event with an immediate post back (e.g. change client picker).  If this flag
		/// is true then any management that generates new dependencies should be done by
		/// the picker itself (e.g. automatic predictions).
		/// </param>
		void CreatePicker(Control control, Boolean postBack);

		/// <summary>
		/// This method allows the implementing controller to store the selection results
		/// before a post back or the page is closed.
		/// </summary>
		/// <param name="control">
		/// A reference to the picker control.  This will be changed to another type when
		/// the item picker is converted to the base ItemPicker control.
		/// </parameter>
		/// <returns>A reference to the resource that has been picked</returns>
		Guid SavePickerResults(Control control);
	}
}
