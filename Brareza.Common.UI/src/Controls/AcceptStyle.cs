namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// AcceptStyle lists the type of accept actions that a container of AcceptCancel
	/// controls can respond to.
	/// </summary>
	public enum AcceptStyle
	{
		/// <summary>
		/// Apply means that the ApplyButton controls are valid targets and/or sources
		/// </summary>
		Apply = 1,

		/// <summary>
		/// Ok means that the OkButton controls are valid targets and/or sources
		/// </summary>
		Ok = 2
	}
}
