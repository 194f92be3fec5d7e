namespace Brareza.WebControls
{
	/// <summary>
	/// Defines the two modes your DiagramControl can be in when it receives a server event.
	/// </summary>
	public enum DiagramServerEventModes
	{
		/// <summary>
		/// The only mode where changes are saved.
		/// </summary>
		Postback,
		/// <summary>
		/// Does not save the changes, but has the benefit of a faster execution.
		/// </summary>
		Callback
	}


}
