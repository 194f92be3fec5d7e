namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// Represents the method that will handle the PanelButtonSetClick event
	/// of MessagePanelControl.
	///	If your container has a MessagePanelControl on it and uses a PanelButtonSet, 
	/// you can receive the PanelButtonSetClick event like this:
	/// 
	///	In your container, add the MessagePanelControl's PanelButtonSetClick event to
	/// a delegate to your PanelButtonSetEventHandler method like
	///	messPanel.PanelButtonSetClick += new PanelButtonSetEventHandler(this.HandleButtonSetClick);
	///	where messPanel = the MessagePanelControl on your container Page
	/// and this.HandleButtonSetClick = your method in your container Page to handle
	/// the event.
	/// </summary>
	public delegate void PanelButtonSetEventHandler(object sender, PanelButtonSetEventArgs args);
}
