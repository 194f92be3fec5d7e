namespace Brareza.Common.UI.Components
{
	/// <summary>
	/// BindDirection enumerates the possible directions a databinding binds data
	/// </summary>
	public enum BindDirection
	{ 
		/// <summary>
		/// "Read" indicates that the data should be bound from
		/// </summary>
		Read = 0x01, 

		/// <summary>
		/// "Write" indicates that the data should be bound to
		/// </summary>
		Write = 0x02
	};
}
