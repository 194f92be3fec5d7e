namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// ApplyCancelType enumerates the possible Apply, Cancel, Ok button cominations
	/// </summary>
	public enum ApplyCancelType
	{ 
		/// <summary>
		/// Default setting.  Results in Apply and Cancel buttons appearing.
		/// </summary>
		ApplyCancel=0, 

		/// <summary>
		/// Results in Ok and Cancel buttons appearing.
		/// </summary>
		OkCancel=1,

		/// <summary>
		/// Buttons do not appear.
		/// </summary>
		Close=2
	};
}
