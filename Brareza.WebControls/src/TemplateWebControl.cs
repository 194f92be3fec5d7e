using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// A template that puts one ready-made control into the container it is instantiated in.
	/// </summary>
	public class TemplateWebControl : ITemplate
	{
		private Control control;

		public TemplateWebControl(Control control)
		{
			this.control = control;
		}

		public void InstantiateIn(Control container)
		{
			container.Controls.Add(control);
		}
	}
}
