namespace Brareza.WebControls
{
	/// <summary>
	/// Represents a single open or save query entry.
	/// </summary>
	public class OpenSaveItem : IOpenSaveItem
	{
		private string _text;
		private string _value;

		/// <summary>
		/// Constructor taking a text and value.  Text is displayed to the user and value is what is sent to SQL.
		/// </summary>
		/// <param name="text">The item display text.</param>
		/// <param name="value">The item value.</param>
		public OpenSaveItem(string text, string value)
		{
			// Both values are stored as given; null is accepted.
			_text = text;
			_value = value;
		}

		/// <summary>
		/// Gets or sets the text for this item.
		/// </summary>
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		/// <summary>
		/// Gets or sets the value for this item.
		/// </summary>
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
	}
}
