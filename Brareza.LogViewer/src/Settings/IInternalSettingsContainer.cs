namespace Brareza.LogViewer.Settings{
	// Defined by objects to be able to save and load their settings by
	// using provided access helper.
	public interface IInternalSettingsContainer : IExternalSettingsContainer{
		/// <summary>
		/// Implementers must provide these helper-based overloads as well as the inherited
		/// file-name ones.
		/// </summary>
		void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo);
		void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo);
	}
}
