/*
 * Contract for objects that set themselves up from a state string.
 */
namespace Brareza.NS
{
	public interface IActivatable
	{
		void InitializeWithState(string stateString);
	}
}
