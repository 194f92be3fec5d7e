namespace Brareza.LogViewer.Settings{
	// Defined by objects to be able to save and load their settings by
	// using provided key path.
	public interface ISubSettingsContainer {
		/// <summary>
		/// Unlike IInternalSettingsContainer, this does not inherit IExternalSettingsContainer.
		/// </summary>
		void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo, string key);
		void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo, string key);
	}
}
