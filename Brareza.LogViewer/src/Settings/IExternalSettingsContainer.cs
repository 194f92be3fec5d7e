using System.Diagnostics.CodeAnalysis;

namespace Brareza.LogViewer.Settings{
	// Defined by objects to be able to save and load their settings against
	// some external store which is recognized by file name.
	public interface IExternalSettingsContainer {
		/// <summary>
		/// mo selects which groups of settings are loaded or saved; see ELoadSaveMode for the
		/// combinations.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "sFileName")]
		void LoadSettings(string sFileName, ELoadSaveMode mo);
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "sFileName")]
		void SaveSettings(string sFileName, ELoadSaveMode mo);
		string SettingsFileFilter{get;}
	}
}
