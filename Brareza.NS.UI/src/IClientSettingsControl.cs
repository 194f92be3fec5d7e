using System;
using Brareza.NS.StandardItems.AgentSettings;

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
	public interface IClientSettingsControl
	{
		/// <summary>
		/// Called to initialise the control.
		/// </summary>
		void Init(ClientSettingsItem settingsPolicy);

		/// <summary>
		/// Called immediately before the Client Settings Page is saved
		/// </summary>
		/// <param name="settingsPolicy">The policy to apply to</param>
		void Update(ClientSettingsItem settingsPolicy);
		
		/// <summary>
		/// Called when the Client Settings Page is saved in the console.
		/// </summary>
		/// <param name="settingsPolicy">The policy to apply to</param>
		void OnSaved( Brareza.NS.StandardItems.AgentSettings.ClientSettingsItem settingsPolicy );

		/// <summary>
		/// Called when Apply is cancelled in the console.
		/// </summary>
		/// <param name="settingsPolicy">The policy to apply to</param>
		void OnCancel(Brareza.NS.StandardItems.AgentSettings.ClientSettingsItem settingsPolicy);
	}
}
