namespace Brareza.Common.UI.Controls
{
	public delegate bool InputValidatorDelegate(string input);
}
