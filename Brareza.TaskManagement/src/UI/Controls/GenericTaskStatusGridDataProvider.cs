/*
 * Data provider for GenericTaskStatusGrid that adds nothing to TaskInstanceGridDataProvider; the
 * base constructor does all setup.
 */
namespace Brareza.TaskManagement.UI.Controls
{
	using Brareza.TaskManagement.UI;
	using Brareza.TaskManagement.UI.Controls.Grid;
	using Brareza.TaskManagement.UI.TaskControls;

	public class GenericTaskStatusGridDataProvider : TaskManagement.UI.TaskControls.TaskInstanceGridDataProvider
	{
		public GenericTaskStatusGridDataProvider() : base()
		{
		}
	}
}
