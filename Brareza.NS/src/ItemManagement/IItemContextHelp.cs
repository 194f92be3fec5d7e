using System.Web.UI;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public interface IItemContextHelp
	{
		/// <exclude />
		string GetContextHelpPageId(Page targetPage, string defaultPageId);
	}
}
