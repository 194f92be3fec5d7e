using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.CA
{
	public class IndividualWebControlTemplate : ITemplate
	{
		private WebControl m_control;

		/// <summary>
		/// The same control instance is added to every container this template is instantiated in.
		/// </summary>
		public IndividualWebControlTemplate(WebControl ctrl )
		{
			m_control	= ctrl;
		}
		#region ITemplate Members

		public void InstantiateIn(Control container)
		{
			container.Controls.Add(m_control);
		}

		#endregion
	}
}
