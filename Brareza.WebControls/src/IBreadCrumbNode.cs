/*
 * Read-only crumb data that BreadCrumbControl copies into each item it renders.
 */
namespace Brareza.WebControls
{
	public interface IBreadCrumbNode
	{
		string Text { get; }

		string Value { get; }

		string TargetUrl { get; }

		string ClientSideOnClick { get; }

		bool HasChildren { get; }

	}


}
