namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// Represents the method that will handle the PanelButtonClick event
	/// of MessagePanelControl.
	/// 
	///	If your container has a MessagePanelControl on it and uses a PanelButton, 
	/// you can receive the PanelButtonClick event like this:
	/// 
	///	In your container, add the MessagePanelControl's PanelButtonClick event to
	/// a delegate to your PanelButtonEventHandler method like
	///	messPanel.PanelButtonClick += new PanelButtonEventHandler(this.HandleButtonClick);
	///	where messPanel = the MessagePanelControl on your container Page
	/// and this.HandleButtonClick = your method in your container Page to handle
	/// the event.
	/// </summary>
	public delegate void PanelButtonEventHandler(object sender, PanelButtonEventArgs args);
}
