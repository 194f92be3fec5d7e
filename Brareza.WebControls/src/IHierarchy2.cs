using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// For nested controls like grids to interact with the hierarchy
	/// </summary>
	public interface IHierarchy2
	{
		/// <summary>
		/// Triggers
		/// </summary>
		/// <param name="requestingChildControl"></param>
		void EnableControl(Control requestingChildControl);
	}
}
