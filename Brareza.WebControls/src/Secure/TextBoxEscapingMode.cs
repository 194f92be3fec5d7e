namespace Brareza.WebControls.Secure
{
	/// <summary>
	/// The escaping modes for the Secure.TextBox control.
	/// </summary>
	public enum TextBoxEscapingMode
	{
		/// <summary>
		/// Escape the values for insertion into a HTML context.
		/// </summary>
		EscapeForHTML,
		/// <summary>
		/// Escape the values for insertion into a SQL context.
		/// </summary>
		EscapeForSQL,
		/// <summary>
		/// Just draw the text as entered, including broken HTML and escape sequences.
		/// </summary>
		Normal
	}
}
