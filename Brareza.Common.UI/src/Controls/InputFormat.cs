namespace Brareza.Common.UI.Controls
{
	// Expected format of a FilteredTextBox's input; Custom is checked by its CustomValidator.
	public enum InputFormat
	{
		Undefined,
		Password,
		Numeric,
		Custom
	}
}
