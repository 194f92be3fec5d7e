using System;

namespace Brareza.NS.UI
{
	/// <summary>
	/// This the interface that needs to be implemented by the control that is used
	/// to configure client settings to be deployed to clients.
	/// </summary>
	/// <remarks>
	/// The host class will be responsible for initalising the control, applying
	/// the client settings class to the control, saving said class to the database
	/// after OnSaved has been called.
	/// </remarks>
	[Obsolete("This interface will be made internal to the platform.")]
	public interface IClientGlobalSettingsControl
	{
		/// <summary>
		/// Called to initialise the control.
		/// </summary>
		void Init();

		/// <summary>
		/// Called immediately before the Client Settings Page is saved
		/// </summary>
		void Update();
		
		/// <summary>
		/// Called when the Client Settings Page is saved in the console.
		/// </summary>
		void OnSaved();

		/// <summary>
		/// Called when Apply is cancelled in the console.
		/// </summary>
		void OnCancel();
	}
}
