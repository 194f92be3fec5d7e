/*
 * Supplies a simple grid data provider and a hook that takes the options and callback arguments.
 */
namespace Brareza.WebControls
{
	public interface ISimpleGridProvider
	{
		ISimpleGridDataProvider DataProvider { get; }

		void OnBeforeGetData(SimpleGridControlOptions options, SimpleGridCallbackEventArgs args);
	}
}
