/*
 * Contract for objects that accept a search, advertising which search options they support.
 */
namespace Brareza.LogViewer.Constructs
{
	public interface ISearchReplaceTarget
	{
		ESearchReplaceOptions	SearchOptions	{get;}
		bool					Search			(SearchReplaceParams p, object o);
	}
}
