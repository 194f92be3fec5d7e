namespace Brareza.WebControls
{
	/// <summary>
	/// Represents a single open or save query entry, but with additional Reference Count data to indicate that the item is being used in Report Schedules.
	/// </summary>
	public class OpenSaveItemPlus : IOpenSaveItemPlus, IOpenSaveItem
	{
		/// <summary>
		/// ReferenceCount and CanEdit are not set by the constructor, so they start at 0 and false
		/// until assigned.
		/// </summary>
		private string _text;
		private string _value;
		private int _refCount;
		private bool _canEdit;

		/// <summary>
		/// Constructor taking text and value strings.  Text is displayed to the user, while the value is what is sent to SQL and is not exposed to the user by default.
		/// </summary>
		/// <param name="text">The display text.</param>
		/// <param name="value">The SQL value.</param>
		public OpenSaveItemPlus(string text, string value)
		{
			// Only text and value are set here; reference data must be assigned separately.
			_text = text;
			_value = value;
		}

		/// <summary>
		/// Gets or sets the Text associated with this item.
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
		/// Gets or sets the value associated with this item.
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

		/// <summary>
		/// Gets or sets the number of references this item has.  (For report scheduling.)
		/// </summary>
		public int ReferenceCount
		{
			get
			{
				return _refCount;
			}
			set
			{
				_refCount = value;
			}
		}

		/// <summary>
		/// Gets or sets whether this item has references that will prevent editing.  (For report scheduling purposes.)
		/// </summary>
		public bool CanEdit
		{
			get
			{
				return _canEdit;
			}
			set
			{
				_canEdit = value;
			}
		}
	}
}
