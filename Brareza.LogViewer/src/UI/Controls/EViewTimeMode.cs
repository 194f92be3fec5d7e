/*
 * Selects the clock for displayed times, with ThisMachine as the zero default.
 */
namespace Brareza.LogViewer.UI.Controls{
	public enum EViewTimeMode{
		ThisMachine = 0,
		SourceMachine = 1,
		UTC = 2
	}
}
