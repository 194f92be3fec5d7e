namespace Brareza.NS.UI.Controls.SelectorWrappers
{
	/// <summary>
	/// Names the generic item picker's UI text resources; the class is empty, only its type is used.
	/// </summary>
	internal class GenericItemPickerResources
	{
	}
}
