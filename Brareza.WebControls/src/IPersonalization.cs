using System;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	/// <summary>
	/// Interface for Personalization
	/// </summary>
	[Guid("2e9e96ce-ded3-490d-b4e7-77b6e91cbf64")]
	public interface IPersonalization
	{
		/// <summary>
		/// gets the client side for callback
		/// </summary>
		string ClientSideOnPersonalizationCallBack { get; }


		/// <summary>
		/// loads user specific settings
		/// </summary>
		void LoadUserSettings(string properties);
	}
}
